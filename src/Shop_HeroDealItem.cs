/*
 * Shows one hero token deal in the shop. Setup fills in the rarity, the affinity token background,
 * the portrait, the unlock-level text and the token progress for a Character. It locks and greys
 * the item when the current user's level is below the unlock level, and it stores a selection
 * callback. When an intro is requested and the item is unlocked, Update plays a delayed scale and
 * Y-flip of the animation target driven by two curves, fades in the portrait and texts, then plays
 * the Spine "In" animation. Clicks play a sound and pass this item to the callback unless it is
 * locked.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Data container for the Hero token item selection to call back to the owner
/// that this item was selected.
/// </summary>
public class Shop_HeroDealItem : MonoBehaviour
{
    /// <summary>
    /// A call back to our owner on which symbol for the hero token deal item was selected.
    /// </summary>
    public delegate void ItemSelected(Shop_HeroDealItem heroDealItem);


    [SerializeField]
    private SpriteSwapper m_TokenBackground;

    [SerializeField]
    private SpriteSwapper m_CharacterImage;


    [SerializeField]
    private Image m_RarityBackground;

    [SerializeField]
    [FormerlySerializedAs("txtRarity")]
    private Text m_RarityText;

    [SerializeField]
    [FormerlySerializedAs("txtRankProgress")]
    private Text m_TokenProgressText;

    [SerializeField]
    [FormerlySerializedAs("lockedGo")]
    private GameObject m_LockContainer;

    [SerializeField]
    [FormerlySerializedAs("txtLevelUnlock")]
    private Text m_LevelUnlockText;


    [SerializeField]
    [FormerlySerializedAs("progressBar")]
    private ProgressBarBehaviour m_ProgressBar;

    [SerializeField]
    [FormerlySerializedAs("skeleAnimNewHero")]
    private Spine.Unity.SkeletonGraphic m_NewHeroSkeletonGraphic;


    [SerializeField]
    private RectTransform m_AnimationTarget;

    [SerializeField]
    [FormerlySerializedAs("animCurveScale")]
    private AnimationCurve m_ScaleAnimationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [SerializeField]
    [FormerlySerializedAs("animCurveRotationY")]
    private AnimationCurve m_YRotationAnimationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    
    [SerializeField]
    [FormerlySerializedAs("introAnimFadeInText")]
    private Text[] m_IntroAnimationFadeInText;

    [SerializeField]
    [FormerlySerializedAs("desaturator")]
    private UIDesaturater m_Desaturator;

    [SerializeField]
    private Button m_Button;

    /// <summary>
    /// Set by Setup when the user's level is below the unlock level. It stops both the intro
    /// animation in Update and the click callback.
    /// </summary>
    private bool m_IsLocked;

    private Character m_Character;

    private RarityRate m_StoreRarityData;

    private ItemSelected m_ItemSelectedCallBack;

    /// <summary>
    /// Owned tokens divided by the rank-up token cost, clamped to 0..1.
    /// </summary>
    private float m_RankProgressValue;

    /// <summary>
    /// Starts at minus the intro delay, so the animation waits until the timer climbs past zero.
    /// For example, a 0.2 second delay starts it at -0.2.
    /// </summary>
    private float m_IntroAnimationTimer;

    private bool m_IntroAnimationDone;
    //For fade in the first frame
    private bool m_AvatarAnimationDone;

    private bool m_PlayIntroAnimation;
    /// <summary>
    /// Makes sure the reset of scale and rotation in Update runs only once after the animation is
    /// skipped or finished. Setup clears it again.
    /// </summary>
    private bool m_AnimationEnded;

    public string RarityText
    {
        get { return m_RarityText.text; }
    }

    public string TokenProgressText
    {
        get { return m_TokenProgressText.text; }
    }

    /// <returns>The localized string for the name of this Character with a space in between the display name and the character name.</returns>
    public string LocalizedCharacterName
    {
        get { return string.Format("{0} {1}", m_Character.localizedDisplayName.ToUpper(), m_Character.localizedName.ToUpper()); }
    }

    public float ProgressBarFill
    {
        get { return m_ProgressBar.CurrentFillTarget; }
    }

    private void Awake()
    {
        // The listener is added only once, here. Setup only swaps the callback, so calling Setup
        // again does not stack click handlers.
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    private void Update()
    {
        // When we're locked the animation will be played in the UI parent.
        if (m_IsLocked || m_IntroAnimationDone || !m_PlayIntroAnimation)
        {
            if (!m_AnimationEnded)
            {
                // Leaves the target at the scale curve's value for time 0 with no rotation.
                m_AnimationEnded = true;
                m_AnimationTarget.localScale = new Vector3(m_ScaleAnimationCurve.Evaluate(0f), m_ScaleAnimationCurve.Evaluate(0f), 1f);
                m_AnimationTarget.localEulerAngles = new Vector3(0f, 0f, 0f);
            }
            return;
        }

        m_IntroAnimationTimer += Time.deltaTime;
        // The intro lasts about 0.41 seconds after the delay. The Spine graphic then shows and
        // plays "In" once on track 0, and the texts tween to full alpha over 0.5 seconds.
        // Resetting the timer to 0 skips the block below this frame. On the next frame the
        // early-return branch applies the final reset pose.
        if (m_IntroAnimationTimer > 0.41f)
        {
            m_NewHeroSkeletonGraphic.gameObject.SetActive(true);
            m_NewHeroSkeletonGraphic.AnimationState.SetAnimation(0, "In", false);
            m_IntroAnimationTimer = 0f;
            m_IntroAnimationDone = true;

            //Fade in token texts
            for (int i = 0; i < m_IntroAnimationFadeInText.Length; ++i)
            {
                m_IntroAnimationFadeInText[i].DOColor(new Color(m_IntroAnimationFadeInText[i].color.r, m_IntroAnimationFadeInText[i].color.g, m_IntroAnimationFadeInText[i].color.b, 1f), 0.5f);
            }
        }

        // A negative timer means the delay is still running. The portrait fade to opaque white
        // over 0.4 seconds is started only once.
        if (m_IntroAnimationTimer > 0f)
        {
            if (!m_AvatarAnimationDone)
            {
                m_CharacterImage.myImg.DOColor(new Color(1f, 1f, 1f, 1f), 0.4f);
                m_AvatarAnimationDone = true;
            }

            m_AnimationTarget.localScale = new Vector3(m_ScaleAnimationCurve.Evaluate(m_IntroAnimationTimer), m_ScaleAnimationCurve.Evaluate(m_IntroAnimationTimer), 1f);
            // The Y angle is 180 times the rotation curve, so a curve value of 0.5 gives 90
            // degrees. The curves are only sampled over times 0 to about 0.41.
            m_AnimationTarget.localEulerAngles = new Vector3(1f, 180f * m_YRotationAnimationCurve.Evaluate(m_IntroAnimationTimer), 1f);
        }
    }

    public void Setup(Character character, int unlockLevel, ItemSelected onItemSelected, bool playIntroAnim, float intoDelay = 0f)
    {
        m_Character = character;
        m_ItemSelectedCallBack = onItemSelected;
        m_PlayIntroAnimation = playIntroAnim;
        m_IntroAnimationTimer = -intoDelay;
        m_IntroAnimationDone = false;
        m_AvatarAnimationDone = false;
        m_AnimationEnded = false;

        // Kept hidden until the intro reaches its end.
        m_NewHeroSkeletonGraphic.gameObject.SetActive(false);

        m_ProgressBar.SetCurrentFill(0f);

        m_IsLocked = false;
        m_Desaturator.SetGreyscaled(false);
        m_LockContainer.SetActive(false);

        m_RarityText.text = m_Character.localizedDisplayRarity.ToUpper();
        m_TokenBackground.SetSprite(string.Format("UI_Eco_{0}Token", m_Character.affinity), false);
        // Requires this item to sit below a menu_Shop in the hierarchy.
        m_RarityBackground.sprite = GetComponentInParent<menu_Shop>().GetRaritySprite((int)m_Character.rarity);
        m_LevelUnlockText.text = string.Format("{0} {1} {2}",
            I2.Loc.ScriptLocalization.TXT_SCRIPTS_HeroPicker_UnlocksAt,
            I2.Loc.ScriptLocalization.TXT_UI_Generic_Level.ToLower(),
            unlockLevel);
        m_CharacterImage.SetSprite(m_Character.image, false);
        m_StoreRarityData = StoreRarityRate.ByRarity((int)m_Character.rarity);
        // A missing rarity entry is only logged, and setup continues.
        if (m_StoreRarityData == null)
        {
            Debug.LogError($"Shop_HeroDealItem.Setup: Could not find store rarity data for rarity {character.rarity}.");
        }

        SetupValues();

        // The lock is applied after SetupValues, so locked items still show their token progress.
        if (BlitzHelper.currentUser.GetLevel() < unlockLevel)
        {
            m_LockContainer.SetActive(true);
            m_Desaturator.SetGreyscaled(true);
            m_IsLocked = true;
        }

        // For the intro, the portrait and the fade-in texts start at alpha 0 so the DOColor tweens
        // in Update can fade them up. Locked items skip this and stay fully visible.
        if (playIntroAnim && !m_IsLocked)
        {
            // Small optimization to setting a base color. Alternative would be to set it in Update with DoColor.
            Color tempCol = m_CharacterImage.myImg.color;
            tempCol.a = 0;
            m_CharacterImage.myImg.color = tempCol;

            for (int i = 0; i < m_IntroAnimationFadeInText.Length; ++i)
            {
                tempCol = m_IntroAnimationFadeInText[i].color;
                tempCol.a = 0;
                m_IntroAnimationFadeInText[i].color = tempCol;
            }
        }
    }

    private void SetupValues()
    {
        GSCharacterRankUp costs = GSCharacterRankUp.GetRankUpCosts(m_Character);
        // Progress is "owned/cost". With 12 tokens owned and a cost of 30, this shows "12/30" with
        // fill 0.4. With 45 owned, it shows "45/30" and the fill is clamped to 1.
        if (costs != null && BlitzHelper.currentUser.items.ContainsKey(m_Character.tokenItemID))
        {
            m_TokenProgressText.text = string.Format(
                "{0}/{1}",
                BlitzHelper.currentUser.items[m_Character.tokenItemID],
                costs.tokenQuantity);
            m_RankProgressValue = Mathf.Clamp(BlitzHelper.currentUser.items[m_Character.tokenItemID] / (float)costs.tokenQuantity, 0f, 1f);
            m_ProgressBar.SetCurrentFill(m_RankProgressValue);
        }
        else
        {
            m_ProgressBar.SetCurrentFill(0f);
            // With no rank-up costs this shows "0/?". A user who owns no tokens sees "0/" followed
            // by the cost.
            m_TokenProgressText.text = string.Format("{0}/{1}", 0, costs != null ? costs.tokenQuantity.ToString() : "?");
        }
    }

    private void OnButtonClicked()
    {
        // The sound plays before the lock check, so locked items still click audibly.
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        if (m_IsLocked)
        {
            return;
        }

        if (m_ItemSelectedCallBack != null)
        {
            m_ItemSelectedCallBack(this);
        }
    }

    public Character GetCharacter()
    {
        return m_Character;
    }
}
