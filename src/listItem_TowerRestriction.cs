/*
 * Sets up one tower restriction tile. The shared label shows only on the current floor when the
 * cached friend shared units for this restriction are not empty. The tile then gets its tooltip,
 * its desaturation and a portrait chosen by restriction type. Any type other than Character or
 * Affinity returns false and leaves the portrait unchanged, after the label, tooltip and
 * desaturation are already applied.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_TowerRestriction : MonoBehaviour
{
	[SerializeField]
	private GameObject m_SharedLabel = null;
	[SerializeField]
	private SimpleCharacterPortrait m_CharacterPortrait = null;

	public bool Initialize(CharacterRestriction characterRestriction, bool isCurrentFloor, bool desaturate)
	{
		bool supported = true;

		if (isCurrentFloor)
		{
			SharedUnit[] sharedUnits = Singleton<UnitBorrowingManager>.Instance.GetCachedFriendSharedUnits(characterRestriction);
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
				supported = false;
				break;
		}

		return supported;
	}
}
