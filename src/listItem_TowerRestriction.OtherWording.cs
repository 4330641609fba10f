/*
 * Sets up one restriction icon for a tower floor: its tooltip, its desaturation and a portrait
 * chosen by restriction type. The shared label appears only on the current floor, when cached
 * friend units match the restriction. Any type other than Character or Affinity leaves the
 * portrait untouched and returns false so the caller can log it.
 */
using UnityEngine;

public partial class listItem_TowerRestriction : MonoBehaviour
{
    public bool Initialize(CharacterRestriction characterRestriction, bool isCurrentFloor, bool desaturate)
    {
        bool restrictionSupported = true;
        if (isCurrentFloor)
        {
            SharedUnit[] friend_units = UnitBorrowingManager.Instance.GetCachedFriendSharedUnits(characterRestriction);
            m_SharedLabel.SetActive(friend_units.Length > 0);
        }
        else
        {
            m_SharedLabel.SetActive(false);
        }

        m_CharacterPortrait.m_TooltipButton.SetTooltip(characterRestriction.TooltipID);
        UIDesaturater.SetDesaturated(gameObject, desaturate);

        switch (characterRestriction.RestrictionType)
        {
            case CharacterRestrictionType.Character:
                m_CharacterPortrait.InitializeStaticCharacter(GSCharacter.ByID(characterRestriction.RestrictionID));
                break;
            case CharacterRestrictionType.Affinity:
                m_CharacterPortrait.InitializeAffinity(characterRestriction.RestrictionID);
                break;
            default:
                restrictionSupported = false;
                break;
        }

        return restrictionSupported;
    }

}
