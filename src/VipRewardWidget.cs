/*
 * Displays one VIP reward as a marker placed along the tier progress bar by its required points,
 * with an optional callout above the bar showing a character portrait, token image or item image.
 * Setup must run first, because every other member reads RewardData, which it assigns. A click, or
 * the IVipRewardWidget tooltip call, hides the callout with a zoop animation and opens a reward
 * tooltip listing the items of the reward's multipurpose entry. Collected rewards get a checkmark.
 */
using DG.Tweening;
using UnityEngine;

public partial class VipRewardWidget : MonoBehaviour, IVipRewardWidget 
{
    public GSVipReward RewardData { get; private set; }

    private void Awake()
    {
        m_Button.onClick.AddListener(OnButtonClicked);
    }

	private void Update()
	{
		// Brings the callout back after it was hidden: while a reward that should show above the
		// bar has an inactive callout, the next left mouse press anywhere zooms it in again.
		if (RewardData != null && RewardData.ShowAboveProgressBar && !m_AboveBarContainer.activeInHierarchy)
		{
			if (Input.GetMouseButtonDown(0))
			{
				ZoopAnimation.StartZoop(m_AboveBarContainer, true);
			}
		}
	}

	public void Setup(GSVipReward reward, int minPointsRange, int maxPointsRange)
    {
        RewardData = reward;
        
        m_RewardFX.SetActive(false);
        m_RewardImage.SetSprite(RewardData.RewardIcon);
        // The checkmark reflects the collected state held by VipManager at setup time.
        m_Checkmark.SetActive(Singleton<VipManager>.Instance.IsRewardCollected(RewardData.id));
        SetupImage();
        SetPosition(minPointsRange, maxPointsRange);
    }

    private void SetupImage()
    {        
        // The callout is shown only for rewards flagged ShowAboveProgressBar. Each branch below
        // leaves exactly one of portrait, token container and item image active.
        m_AboveBarContainer.SetActive(RewardData.ShowAboveProgressBar);
        m_AboveBarText.text = RewardData.GetAboveProgressBarText();
        if (RewardData.IsCharacter())
        {
            m_AboveBarItemImage.gameObject.SetActive(false);
            m_AboveBarTokenContainer.SetActive(false);
            m_AboveBarCharacterPortrait.gameObject.SetActive(true);
            m_AboveBarCharacterPortrait.InitializeStaticCharacter(RewardData.GetCharacterData());
        }
        else if (RewardData.IsCharacterToken())
        {
            m_AboveBarItemImage.gameObject.SetActive(false);
            m_AboveBarCharacterPortrait.gameObject.SetActive(false);
            m_AboveBarTokenContainer.SetActive(true);
            m_AboveBarTokenImage.SetSprite(RewardData.GetAboveProgressBarImage());
        }
        else
        {
            m_AboveBarCharacterPortrait.gameObject.SetActive(false);
            m_AboveBarTokenContainer.SetActive(false);
            m_AboveBarItemImage.gameObject.SetActive(true);
            m_AboveBarItemImage.SetSprite(RewardData.GetAboveProgressBarImage());
        }
    }

    private void SetPosition(int minPointsRange, int maxPointsRange)
    {
        RectTransform screenRect = transform.parent as RectTransform;
        RectTransform rectTransform = transform as RectTransform;
        float widthHalfed = screenRect.rect.width / 2.0f;
        // Maps RequiredPoints from the point range onto the parent's width centred on zero.
        // Treating ConvertRange as linear, a 100..300 range on a 400-wide parent puts a 200-point
        // reward at x = 0 and a 300-point one at x = 200.
        float x = MathUtil.ConvertRange(RewardData.RequiredPoints, minPointsRange, maxPointsRange, -widthHalfed, widthHalfed);
        // Keeps the vertical position from the template's layout.
        float y = rectTransform.anchoredPosition.y;
        rectTransform.anchoredPosition = new Vector2(x, y);
    }

    private void OnButtonClicked()
    {
        if(RewardData.ShowAboveProgressBar)
        {
            // Hides the callout before the tooltip opens; Update restores it on a later mouse
            // press.
            ZoopAnimation.StartZoop(m_AboveBarContainer, false);
        }
        
        string mpName = RewardData.RewardItemMpNameID;
        var itemList = DB.CraftingDB.FlattenMultipurposeQC(mpName);

        string tooltipTitle = LocUtil.Localize("TXT_UI_VipRewardTooltipTitle", RewardData.RequiredPoints);
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
        RewardTooltip.Get().OpenTooltip(itemList, tooltipTitle);
    }

    #region IVipRewardWidget Implementation
    void IVipRewardWidget.MarkRewardCollected()
    {
        m_Checkmark.SetActive(true);
        if (RewardData.ShowAboveProgressBar)
        {
            // Collecting re-shows a callout that a tooltip had hidden.
            m_AboveBarContainer.SetActive(true);
        }
    }

    void IVipRewardWidget.ShowTooltip()
    {
        if (RewardData.ShowAboveProgressBar)
        {
            ZoopAnimation.StartZoop(m_AboveBarContainer, false);
        }

        string mpName = RewardData.RewardItemMpNameID;
        var itemList = DB.CraftingDB.FlattenMultipurposeQC(mpName);

        RectTransform rewardWidgetTransform = transform as RectTransform;
        Vector2 screenPosition = rewardWidgetTransform.GetScreenPosition();
        screenPosition.y += m_RewardToolipOffsetY;

        // This overload takes an explicit screen position and a generic reward title key instead
        // of the points-based title used on click.
        RewardTooltip.Get().OpenTooltip(itemList, screenPosition, "TXT_SCRIPTS_Generic_Reward");
    }

    [ContextMenu("Play Reward FX")]
    float IVipRewardWidget.PlayRewardFX()
    {
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_quest_collect_flash", false);
        // Spawns a fresh copy of the inactive FX template under this widget and destroys it after
        // one second. Each call therefore gets its own effect while the template stays inactive.
        GameObject prefab = Instantiate(m_RewardFX, transform, false);
        prefab.SetActive(true);
        Destroy(prefab, 1.0f);
        return 0.5f;
    }
    #endregion IVipRewardWidget Implementation
}
