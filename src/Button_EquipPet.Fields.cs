using UnityEngine;

// A pet slot button: the pet stored in it, its image, and its selection mark.
public partial class Button_EquipPet
{
	private Pet m_Pet;

	public SpriteSwapper m_petImg;
	public GameObject m_SelectedImg;
}
