/*
 * Shows one tower-floor restriction as a portrait, either for a specific character or for an
 * affinity. It sets a tooltip and desaturation, and shows the shared-unit label only on the
 * current floor. For any other restriction type it returns false, after the tooltip and
 * desaturation have already been applied, and leaves the portrait as it was.
 */
using UnityEngine;

public partial class listItem_TowerRestriction : MonoBehaviour 
{
    public bool Initialize(CharacterRestriction characterRestriction, bool isCurrentFloor, bool desaturate)
    {
        bool returnValue = true;

        if (isCurrentFloor)
        {
            SharedUnit[] sharedUnits = UnitBorrowingManager.Instance.GetCachedFriendSharedUnits(characterRestriction);
            // The label shows when at least one cached friend-shared unit meets this restriction.
            m_SharedLabel.SetActive(sharedUnits.Length > 0);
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
            m_CharacterPortrait.InitializeStaticCharacter(GSStaticData<GSCharacter>.ByID(characterRestriction.RestrictionID));
            break;
        case CharacterRestrictionType.Affinity:
            m_CharacterPortrait.InitializeAffinity(characterRestriction.RestrictionID);
            break;
        default:
            returnValue = false;
            break;
        }

        return returnValue;
    }
}
