/*
 * Turns a press-and-release on a UI element into opening a tooltip. On release it opens either a
 * RewardTooltip for a reward item or a Tooltip built from an ID or from a custom GSTooltip. The
 * setters choose what is shown. A custom tooltip wins over the ID, and a positive reward item ID
 * wins over both. The pointer handlers track a touch that started while the button was
 * interactable and that neither left the element nor turned into a drag. m_JustCallback turns the
 * release into a plain OnClick callback with no tooltip.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class TooltipButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    /// <summary>
    /// When set, this tooltip is used instead of the static Tooltip.Get() instance, for example an
    /// embedded tooltip.
    /// </summary>
    [SerializeField]
    private Tooltip m_UseSpecificTooltip;

    [SerializeField]
    private string m_TooltipID = string.Empty;

    [SerializeField]
    private UnityEvent m_OnClick = new UnityEvent();

    [SerializeField]
    private string m_RewardHeader = "TXT_SCRIPTS_Generic_Reward";

    /// <summary>
    /// A positive value sends the release to RewardTooltip instead of the regular tooltip.
    /// </summary>
    [SerializeField]
    private int m_RewardItemId;

    /// <summary>
    /// When non-null, this object is shown instead of looking up m_TooltipID. SetTooltip clears it
    /// so the ID takes effect again.
    /// </summary>
    private GSTooltip m_CustomTooltip;

    public bool m_Interactable = true;

    private bool m_InTouch;
    public UnityEvent OnClick { get { return m_OnClick; } }

    public bool m_JustCallback;

    public void SetTooltip(string tooltipID)
    {
        m_TooltipID = tooltipID;
        m_CustomTooltip = null;
    }

    public void SetCustomTooltip(GSTooltip customTooltip)
    {
        m_CustomTooltip = customTooltip;
    }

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

    public void SetChanceTooltip(string header, int itemId)
    {
        // A null or empty header keeps the current reward header.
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
    /// Adds one line per rarity with a chance above zero, in fixed order from common to legendary,
    /// with every rarity except common wrapped in a colour tag. Example: info "Opens chests" with
    /// common 0.5 and rare 0.25 becomes "Opens chests", a blank line, then "&lt;common&gt;: 50"
    /// with % and "&lt;rare&gt;: 25" with %. If no key data exists for the item, the text is passed
    /// through unchanged.
    /// </summary>
    public void SetCustomTooltipForKey(int itemID, string localizedHeaderText, string localizedInfoText, string image, string quantityText = null)
    {
        var rarityList = new System.Collections.Generic.List<string>();
        var chanceList = new System.Collections.Generic.List<float>();
        var keyInfo = GSSummonKey.ByItemID(itemID);
        
        if(keyInfo != null)
        {
            if (keyInfo.commonChance > 0)
            {
                rarityList.Add(LocUtil.Localize("Data_GSTooltip_headerText_Rarity_Common"));
                chanceList.Add(keyInfo.commonChance);
            }
            if (keyInfo.rareChance > 0)
            {
                string colorString = Core.Str.Build("<color=#66A7FF>", LocUtil.Localize("Data_GSTooltip_headerText_Rarity_Rare"), "</color>");
                rarityList.Add(colorString);
                chanceList.Add(keyInfo.rareChance);
            }
            if (keyInfo.veryRareChance > 0)
            {
                string colorString = Core.Str.Build("<color=#FFD748>", LocUtil.Localize("Data_GSTooltip_headerText_Rarity_Very_Rare"), "</color>");
                rarityList.Add(colorString);
                chanceList.Add(keyInfo.veryRareChance);
            }
            if (keyInfo.epicChance > 0)
            {
                string colorString = Core.Str.Build("<color=#a859ff>", LocUtil.Localize("Data_GSTooltip_headerText_Rarity_Epic"), "</color>");
                rarityList.Add(colorString);
                chanceList.Add(keyInfo.epicChance);
            }
            if (keyInfo.legendaryChance > 0)
            {
                string colorString = Core.Str.Build("<color=#ef4040>", LocUtil.Localize("Data_GSTooltip_headerText_Rarity_Legendary"), "</color>");
                rarityList.Add(colorString);
                chanceList.Add(keyInfo.legendaryChance);
            }

            // The extra newline here, together with the newline that starts each rarity line,
            // leaves one empty line between the description and the chance list.
            localizedInfoText = Core.Str.Build(localizedInfoText, "\n");
            for (int i = 0; i < rarityList.Count; i++)
            {
                localizedInfoText = Core.Str.Build(localizedInfoText, "\n", rarityList[i],": ", (chanceList[i] * 100).ToString(), "%");
            }
        }

        SetCustomTooltipWithImage(localizedHeaderText, localizedInfoText, image, quantityText);
    }

    #region Pointer Input Override

    public void OnPointerDown(PointerEventData eventData)
    {
        // A press only starts a touch while the button is interactable.
        m_InTouch = true && m_Interactable;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving the element cancels the touch, so releasing outside it opens nothing.
        m_InTouch = false;
    }

    public void ForceOff()
    {
        m_InTouch = false;
    }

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

        // A release that ends a drag (such as a scroll) is ignored, but the touch is still cleared
        // above.
        if (!eventData.dragging)
        {
            if (m_JustCallback)
            {
                m_OnClick.Invoke();
                return;
            }

            // This check runs before the reward branch, so even a reward tooltip needs either a
            // specific Tooltip or the static instance to exist.
            if (!m_UseSpecificTooltip && Tooltip.Get() == null)
            {
                Debug.LogError("TooltipButton.OnPointerUp: No tooltip to open.");
                return;
            }

            if (m_RewardItemId > 0)
            {
                RewardTooltip rewardTooltip = RewardTooltip.Get();
                AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
                // The reward path returns without invoking m_OnClick, unlike the regular tooltip
                // path below.
                rewardTooltip.OpenTooltip(DB.CraftingDB.FlattenItemQC(m_RewardItemId), null, m_RewardHeader);
                return;
            }

            Tooltip tooltip = m_UseSpecificTooltip == null ? Tooltip.Get() : m_UseSpecificTooltip;
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
            if (m_CustomTooltip == null)
            {
                tooltip.OpenTooltip(m_TooltipID);
            }
            else
            {
                tooltip.OpenTooltip(m_CustomTooltip);
            }
            // OnClick fires after the tooltip has been asked to open, even if OpenTooltip rejected
            // it.
            m_OnClick.Invoke();
        }
    }
    #endregion

    public void GenerateFromItem(GSItem item)
    {
        SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
    }

    public void GenerateFromCurrency(int currency)
    {
        // Currency 1 selects the "Crowns" tooltip ID, and any other value selects "Coins".
        SetTooltip(currency == 1 ? "Crowns" : "Coins");
    }

    public static bool RequiresCustomKeyTooltip(int itemCategory)
    {
        return itemCategory == 4;
    }
}
