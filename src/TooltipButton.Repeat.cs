/*
 * Configures which tooltip a button opens, then opens it when a press is released on the button.
 * There are three choices: a tooltip ID, a custom GSTooltip, or a reward item ID. The setters only
 * store the choice, and OnPointerUp reads the stored fields to decide what happens. A press arms
 * m_InTouch in OnPointerDown. OnPointerExit or ForceOff disarm it. OnPointerUp acts only if the
 * press is still armed and the pointer is not dragging. It then either invokes OnClick alone
 * (m_JustCallback) or opens the chosen tooltip.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public partial class TooltipButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	/// <summary>
	/// Exposes the click event so callers can add listeners. It is invoked on release in
	/// callback-only mode and after a regular tooltip opens, but not on the reward or error paths.
	/// </summary>
	public UnityEvent OnClick
	{
		get
		{
			return m_OnClick;
		}
	}

	/// <summary>
	/// Clears m_CustomTooltip because OnPointerUp prefers it whenever it is non-null; without this
	/// an earlier custom tooltip would keep showing instead of the ID.
	/// </summary>
	public void SetTooltip(string tooltipID)
	{
		m_TooltipID = tooltipID;
		m_CustomTooltip = null;
	}

	/// <summary>
	/// Leaves m_TooltipID as it was; the custom tooltip simply takes precedence while it is set.
	/// </summary>
	public void SetCustomTooltip(GSTooltip customTooltip)
	{
		m_CustomTooltip = customTooltip;
	}

	/// <summary>
	/// Builds a new GSTooltip each call, replacing any earlier custom tooltip rather than editing
	/// it.
	/// </summary>
	public void SetCustomTooltip(string localizedHeaderText, string localizedInfoText)
	{
		m_CustomTooltip = new GSTooltip();
		m_CustomTooltip.localizedHeaderText = localizedHeaderText;
		m_CustomTooltip.localizedInfoText = localizedInfoText;
	}

	public void SetCustomTooltipWithImage(string localizedHeaderText, string localizedInfoText, string image, string quantityText = null)
	{
		m_CustomTooltip = new GSTooltip();
		m_CustomTooltip.localizedHeaderText = localizedHeaderText;
		m_CustomTooltip.localizedInfoText = localizedInfoText;
		m_CustomTooltip.image = image;
		m_CustomTooltip.quantityText = quantityText;
	}

	/// <summary>
	/// A null or empty header keeps the previous m_RewardHeader. An itemId above zero makes
	/// OnPointerUp open the reward tooltip instead of the ID or custom tooltip; zero or below turns
	/// that route off.
	/// </summary>
	public void SetChanceTooltip(string header, int itemId)
	{
		if (!string.IsNullOrEmpty(header))
		{
			m_RewardHeader = header;
		}

		m_RewardItemId = itemId;
	}

	public void SetCustomTooltipWithHeroToken(string localizedHeaderText, string localizedInfoText, string characterID, string quantityText = null)
	{
		m_CustomTooltip = new GSTooltip();
		m_CustomTooltip.localizedHeaderText = localizedHeaderText;
		m_CustomTooltip.localizedInfoText = localizedInfoText;
		m_CustomTooltip.heroToken = characterID;
		m_CustomTooltip.quantityText = quantityText;
	}

	public void SetCustomTooltipWithHeroCard(string localizedHeaderText, string localizedInfoText, string characterID)
	{
		m_CustomTooltip = new GSTooltip();
		m_CustomTooltip.localizedHeaderText = localizedHeaderText;
		m_CustomTooltip.localizedInfoText = localizedInfoText;
		m_CustomTooltip.heroCard = characterID;
	}

	/// <summary>
	/// Appends a chance list to the info text when a summon key exists for itemID, then stores
	/// everything as an image tooltip. Rarities with a zero chance are skipped, and the rest keep
	/// the order common, rare, very rare, epic, legendary. Only the common label is left without a
	/// rich-text colour tag. Example: rareChance 0.25 adds a line "Rare: 25%". With no key, the
	/// info text is passed through unchanged.
	/// </summary>
	public void SetCustomTooltipForKey(int itemID, string localizedHeaderText, string localizedInfoText, string image, string quantityText = null)
	{
		List<string> chanceLabels = new List<string>();
		List<float> chances = new List<float>();

		var key = GSSummonKey.ByItemID(itemID);

		if (key != null)
		{
			if (key.commonChance > 0.0f)
			{
				chanceLabels.Add(LocUtil.Localize("Data_GSTooltip_headerText_Rarity_Common"));
				chances.Add(key.commonChance);
			}

			if (key.rareChance > 0.0f)
			{
				string t = Core.Str.Build("<color=#66A7FF>", LocUtil.Localize("Data_GSTooltip_headerText_Rarity_Rare"), "</color>");
				chanceLabels.Add(t);
				chances.Add(key.rareChance);
			}

			if (key.veryRareChance > 0.0f)
			{
				string t = Core.Str.Build("<color=#FFD748>", LocUtil.Localize("Data_GSTooltip_headerText_Rarity_Very_Rare"), "</color>");
				chanceLabels.Add(t);
				chances.Add(key.veryRareChance);
			}

			if (key.epicChance > 0.0f)
			{
				string t = Core.Str.Build("<color=#a859ff>", LocUtil.Localize("Data_GSTooltip_headerText_Rarity_Epic"), "</color>");
				chanceLabels.Add(t);
				chances.Add(key.epicChance);
			}

			if (key.legendaryChance > 0.0f)
			{
				string t = Core.Str.Build("<color=#ef4040>", LocUtil.Localize("Data_GSTooltip_headerText_Rarity_Legendary"), "</color>");
				chanceLabels.Add(t);
				chances.Add(key.legendaryChance);
			}

			// Puts a blank line between the description and the first chance line, since each
			// chance line also starts with a newline.
			localizedInfoText = Core.Str.Build(localizedInfoText, "\n");
			for (int i = 0; i < chanceLabels.Count; i++)
			{
				localizedInfoText = Core.Str.Build(localizedInfoText, "\n", chanceLabels[i], ": ", (chances[i] * 100).ToString(), "%");
			}
		}

		SetCustomTooltipWithImage(localizedHeaderText, localizedInfoText, image, quantityText);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Arms the press only when the button is interactable, so a non-interactable button never
		// reacts to the matching pointer-up.
		m_InTouch = true && m_Interactable;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		m_InTouch = false;
	}

	/// <summary>
	/// Indicate to TooltipButton that we should ignore any pointerup input.
	/// </summary>
	public void ForceOff()
	{
		m_InTouch = false;
	}

	/// <summary>
	/// The flag is cleared before anything else, so one press produces at most one action. Releases
	/// that end a drag are ignored.
	/// </summary>
	public void OnPointerUp(PointerEventData eventData)
	{
		if (!m_InTouch)
		{
			return;
		}

		m_InTouch = false;

		if (!m_Interactable)
		{
			return;
		}

		if (!eventData.dragging)
		{
			if (m_JustCallback)
			{
				m_OnClick.Invoke();
			}
			else
			{
				// This logs only when no specific tooltip is assigned and Tooltip.Get() returns
				// null.
				if (m_UseSpecificTooltip == null && Tooltip.Get() == null)
				{
					Debug.LogError("TooltipButton.OnPointerUp: No tooltip to open.");
				}
				else if (m_RewardItemId > 0)
				{
					// The reward branch runs only if the check above found a tooltip (specific or
					// shared), even though it opens RewardTooltip. The item is expanded with
					// CraftingDB.FlattenItemQC before display.
					var rewardTooltip = RewardTooltip.Get();

					AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);

					var itemList = CraftingDB.FlattenItemQC(m_RewardItemId);

					rewardTooltip.OpenTooltip(itemList, null, m_RewardHeader);
				}
				else
				{
					// A tooltip assigned to this button wins over the shared one from
					// Tooltip.Get().
					Tooltip tooltip = m_UseSpecificTooltip != null ? m_UseSpecificTooltip : Tooltip.Get();

					AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);

					if (m_CustomTooltip == null)
					{
						tooltip.OpenTooltip(m_TooltipID);
					}
					else
					{
						tooltip.OpenTooltip(m_CustomTooltip);
					}

					m_OnClick.Invoke();
				}
			}
		}
	}

	public void GenerateFromItem(GSItem item)
	{
		// No quantity text is passed, so the item tooltip shows none.
		SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
	}

	public void GenerateFromCurrency(int currency)
	{
		// Currency 1 maps to the "Crowns" tooltip ID; any other value falls back to "Coins".
		switch (currency)
		{
			case 1: SetTooltip("Crowns"); break;
			default:
				SetTooltip("Coins");
				break;
		}
	}

	/// <summary>
	/// Only category 4 returns true; every other value returns false.
	/// </summary>
	public static bool RequiresCustomKeyTooltip(int itemCategory)
	{
		switch (itemCategory)
		{
			case 4:
				return true;
			default:
				return false;
		}
	}
}
