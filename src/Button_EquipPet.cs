/*
 * Holds one pet slot button's pet, swaps its icon between filled and empty sprites, and toggles a
 * selection highlight.
 */
using UnityEngine;

public partial class Button_EquipPet : MonoBehaviour {
    public void Setup(Pet pet) {
        m_Pet = pet; //Storing the Pet info in this script for later use and comparison
        m_petImg.SetSprite("Button_Pet_Cat", false);
    }

    public void ClearInfo() {
        m_Pet = null;
        m_petImg.SetSprite("Button_Pet_Generic", false);
    }

    public bool IsFilled() {
        if (m_Pet == null) { return false; }
        return true;
    }

    public Pet GetPetInfo() {
        return m_Pet;
    }

    public bool IsSelected() {
        // This is true only when the highlight and all of its parents are active.
        return m_SelectedImg.activeInHierarchy;
    }

    public void SetSelected(bool b) {
        m_SelectedImg.SetActive(b);
    }
}
