/*
 * Shows one pet as a collection list cell: image, rarity, level, equipped marker, selection glow
 * and mass-sell marking. Setup copies per-item data from the list and draws it, and the glow and
 * mass-sell setters write their flags back into that data object so a recycled cell can restore
 * them. UpdateDisplay picks the greyscale, gradient and level colour from the pet's level against
 * the parent menu's character and from whether the pet is equipped. Tapping calls the list's
 * callback, lights the glow and clears new-item notifications.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UtilLibrary;
using Core;


public partial class listItem_CollectionPet : MonoBehaviour, ScrollBox2ListItem<PetItemData>
{
	public Pet	pet	{ get { return m_PetItemData.Pet;	} }


	/// <summary>
	/// The click listener is added once here and not in Setup, so reusing the cell does not stack
	/// handlers.
	/// </summary>
	void Awake()
	{
		m_RectTransform = transform as RectTransform;

		m_NotificationHandler = GetComponentInChildren<NotificationHandler>();

		m_Button.onClick.AddListener(OnButtonClicked);
	}


	public void	Setup(PetItemData petItemData)
	{
		// The object name carries the pet id, which makes each cell easy to tell apart in the
		// scene hierarchy.
		name = Str.Build("listItem_CollectionPet ", petItemData.Pet.id);
		
		// Set data.
		m_PetItemData = petItemData;
		m_ParentMenu = m_PetItemData.ParentMenu;
		m_OnTap = m_PetItemData.OnTap;

		// Setup UI.
		m_PetImage.SetSprite(m_PetItemData.Pet.image);
		m_RarityIcon.SetSprite(m_PetItemData.Pet.rarityIcon);
		// The saved glow and mass-sell flags are applied from the data before UpdateDisplay, so a
		// recycled cell shows the right selection state.
		SetGlowActive(m_PetItemData.GlowState);
		SetMassSellState(m_PetItemData.MassSellState);
		UpdateDisplay();

		NotificationHandler.SetAssociatedID(gameObject, AlertManager.AlertCategory.Pet,
			m_PetItemData.Pet.petID);
	}


	public void	UpdateDisplay()
	{
		m_LevelText.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + m_PetItemData.Pet.level;
		m_EquippedIcon.SetActive(m_PetItemData.Pet.equippedTo != null);
		m_MassSellCheckmark.SetActive(m_PetItemData.MassSellState);

		// Over-level comes first: a level 12 pet seen with a level 10 character is greyed out with
		// red level text even if it is equipped. With no character on the parent menu, the level
		// test is skipped.
		if (m_ParentMenu.character != null && m_PetItemData.Pet.level > m_ParentMenu.character.level)
		{
			m_Desaturator.SetGreyscaled(true);
			m_EquippedGradient.SetActive(false);
			m_LevelText.color = ColorConstants.invalidRed;
		}
		else if (m_PetItemData.Pet.equippedTo != null)
		{
			m_Desaturator.SetGreyscaled(true);
			m_EquippedGradient.SetActive(true);
			m_LevelText.color = ColorConstants.textGrey;
		}
		else if (m_ParentMenu.character != null && m_PetItemData.Pet.level > m_ParentMenu.character.level)
		{
			m_Desaturator.SetGreyscaled(true);
			m_EquippedGradient.SetActive(false);
			m_LevelText.color = ColorConstants.invalidRed;
		}
		else if (m_PetItemData.Pet.equippedTo == null)
		{
			m_Desaturator.SetGreyscaled(false);
			m_EquippedGradient.SetActive(false);
			m_LevelText.color = Color.white;
		}
	}

	public void	SetMassSellState(bool active)
	{
		// Stored in the shared item data so the marking survives the cell being recycled for
		// another row.
		m_PetItemData.MassSellState = active;

		foreach (Image img in m_MassSellDarkenImages)
			img.color = !active ? Color.white : m_MassSellColor;

		m_MassSellCanvasGroup.alpha = !active ? 1.0f : m_MassSellAlpha;
		m_MassSellCheckmark.SetActive(active);
	}

	public void	SetGlowActive(bool active)
	{
		m_PetItemData.GlowState = active;
		m_SelectGlow.SetActive(active);
	}

	void OnButtonClicked()
	{
		if (m_OnTap != null)
		{
			m_OnTap(m_PetItemData.Pet);
		}

		// Glow is set after the callback, so the callback cannot clear the highlight on the tapped
		// cell.
		SetGlowActive(true);

		m_NotificationHandler.ButtonClearNewNotifications();
	}
}
