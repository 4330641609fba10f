/*
 * Displays a player's avatar sprite, level badge and VIP frame inside a prefab that fills its
 * parent, for either the local player or another player. Callers create it with Instantiate, then
 * call one of the two setup methods. Each records whether this is the local user and feeds the
 * shared Setup path. Awake and OnDestroy pair up subscriptions to the avatar-edit and VIP-tier
 * events. Those handlers act only when m_IsLocalUser is set, refreshing the sprite or frame from
 * live data. The click callback given at setup decides whether the button responds.
 */
using System;
using UnityEngine;

public partial class PlayerAvatar : MonoBehaviour
{
    /// <summary>
    /// Loads the prefab from the bundle and parents it without keeping world position. Stretched
    /// anchors with zero size delta make it fill the parent rect exactly; the returned component is
    /// read from the prefab root.
    /// </summary>
    public static PlayerAvatar Instantiate(Transform parent)
    {
        GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(DMBundleUtil.LoadAsset<GameObject>("PlayerAvatar"));
        RectTransform rectTransform = gameObject.transform as RectTransform;
        rectTransform.SetParent(parent, false);
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.sizeDelta = Vector2.zero;
        return gameObject.GetComponent<PlayerAvatar>();
    }
    private void Awake()
    {
        // Caches the bloop effect so Setup can enable or disable it together with the button.
        this.m_Bloop = this.m_Button.GetComponent<UIButtonBloop>();
        this.m_Button.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonClick));
        // Removed again in OnDestroy so the static event stops calling a destroyed avatar; the VIP
        // subscription is skipped while the manager instance is null.
        subMenu_EditAvatar.OnAvatarChanged += this.OnPlayerAvatarChanged;
        if (Singleton<VipManager>.Instance != null)
        {
            Singleton<VipManager>.Instance.OnTierChanged += this.OnVipTierChanged;
        }
    }
    private void OnDestroy()
    {
        subMenu_EditAvatar.OnAvatarChanged -= this.OnPlayerAvatarChanged;
        if (Singleton<VipManager>.Instance != null)
        {
            Singleton<VipManager>.Instance.OnTierChanged -= this.OnVipTierChanged;
        }
    }
    public void SetupForLocalUser(bool showLevelText, Action onClickCallback = null)
    {
        this.m_IsLocalUser = true;
        UI.Util.SetPlayerAvatarSprite(this.m_AvatarSprite);
        // The level stays null when not shown, which Setup turns into a hidden level container.
        int? value = default(int?);
        if (showLevelText)
        {
            value = new int?(BlitzHelper.currentUser.GetLevel());
        }
        // VIP points are read from the manager here, whereas the remote path takes them from the
        // caller.
        this.Setup(value, Singleton<VipManager>.Instance.VipPoints, onClickCallback);
    }
    public void SetupForRemoteUser(int avatarClassID, int? playerLevel, int vipPoints, int fallbackID = 86, Action onClickCallback = null)
    {
        this.m_IsLocalUser = false;
        UI.Util.SetAvatarSprite(this.m_AvatarSprite, avatarClassID, fallbackID);
        this.Setup(playerLevel, vipPoints, onClickCallback);
    }
    public void SetOutlineActive(bool active)
    {
        this.m_Outline.SetActive(active);
    }
    private void Setup(int? playerLevel, int vipPoints, Action onClickCallback)
    {
        // A null level still formats as 0, but its container is hidden on the next line.
        this.m_LevelText.text = LocUtil.Localize("Text_LVL_Abreviated", new object[] { playerLevel ?? 0 });
        this.m_LevelContainer.SetActive(playerLevel != null);
        this.m_OnClickCallback = onClickCallback;
        // Without a callback both the bloop effect and the button are disabled, so the avatar
        // cannot be clicked.
        this.m_Bloop.enabled = this.m_OnClickCallback != null;
        this.m_Button.enabled = this.m_Bloop.enabled;
        this.SetupVipFrame(vipPoints);
    }
    private void SetupVipFrame(int points)
    {
        // Prefabs with neither frame skip VIP framing entirely.
        if (this.m_FrameLarge == null && this.m_FrameSmall == null)
        {
            return;
        }
        // Takes the highest PlayerAvatarFrame benefit reachable with these points; its
        // StringVariable is used as the frame sprite name.
        GSVipBenefit highestBenefitOfType = GSVipBenefit.GetHighestBenefitOfType(GSVipBenefit.BenefitType.PlayerAvatarFrame, points);
        if (highestBenefitOfType != null && !string.IsNullOrEmpty(highestBenefitOfType.StringVariable))
        {
            // Tiers at sorted index 3 or higher use the large frame and lower ones the small
            // frame; the other frame is hidden.
            if (highestBenefitOfType.UnlockTier.GetSortedIndex() >= 3)
            {
                this.m_FrameLarge.SetSprite(highestBenefitOfType.StringVariable, false);
                this.m_FrameLarge.gameObject.SetActive(true);
                this.m_FrameSmall.gameObject.SetActive(false);
                return;
            }
            this.m_FrameSmall.SetSprite(highestBenefitOfType.StringVariable, false);
            this.m_FrameSmall.gameObject.SetActive(true);
            this.m_FrameLarge.gameObject.SetActive(false);
            return;
        }
        else
        {
            // With no qualifying benefit or an empty sprite name, the small frame falls back to
            // the white border.
            this.m_FrameSmall.SetSprite("VIP_Border_White", false);
            this.m_FrameSmall.gameObject.SetActive(true);
            this.m_FrameLarge.gameObject.SetActive(false);
        }
    }
    private void OnButtonClick()
    {
        if (this.m_OnClickCallback != null)
        {
            this.m_OnClickCallback();
        }
    }
    private void OnPlayerAvatarChanged()
    {
        // Only the local user's avatar follows edits; remote avatars keep the sprite given at
        // setup.
        if (this.m_IsLocalUser)
        {
            UI.Util.SetPlayerAvatarSprite(this.m_AvatarSprite);
        }
    }
    private void OnVipTierChanged(GSVipTier newTier)
    {
        if (!this.m_IsLocalUser)
        {
            return;
        }
        Debug.Log("TIER CHANGED");
        // Re-reads current points instead of using newTier, so the frame comes from the same
        // benefit lookup as setup.
        this.SetupVipFrame(Singleton<VipManager>.Instance.VipPoints);
    }
}
