/*
 * A shop tile for a hero deal. Setup fills it from a character: rarity text and sprite, affinity
 * token background, unlock level and token progress. It greys the tile and shows a lock when the
 * current user's level is below the unlock level. When an intro is requested for an unlocked tile,
 * Setup makes the avatar and texts transparent, and Update then runs a timer that starts at minus
 * the delay, scaling and spinning the tile along curves and fading everything in. A click plays a
 * sound and, unless the tile is locked, passes the tile to the selection callback.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ChartboostSdk;
using DG.Tweening;
using Spine.Unity;

public partial class Shop_HeroDealItem : MonoBehaviour
{
    public string RarityText { get { return m_RarityText.text; } }

    public string TokenProgressText { get { return m_TokenProgressText.text; } }

    /// <summary>
    /// Joins the display name and the name, each upper-cased, with a space between them.
    /// </summary>
    public string LocalizedCharacterName { get { return $"{m_Character.localizedDisplayName.ToUpper()} {m_Character.localizedName.ToUpper()}"; } }

    public float ProgressBarFill { get { return m_ProgressBar.CurrentFillTarget; } }

    private void Awake()
    {
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    private void Update()
    {
        // Locked tiles, finished intros and tiles without an intro snap once to the scale curve's
        // value at time 0 with no rotation; m_AnimationEnded keeps this to once per Setup.
        if (m_IsLocked || m_IntroAnimationDone || !m_PlayIntroAnimation)
        {
            if (!m_AnimationEnded)
            {
                m_AnimationEnded = true;
                m_AnimationTarget.localScale = new Vector3(m_ScaleAnimationCurve.Evaluate(0), m_ScaleAnimationCurve.Evaluate(0), 1f);
                m_AnimationTarget.localEulerAngles = new Vector3(0, 0, 0);
            }
            return;
        }

        m_IntroAnimationTimer += Time.deltaTime;

        // After 0.41 s the hero skeleton plays "In", the texts fade in, and the done flag sends
        // every later frame to the early return above.
        if (m_IntroAnimationTimer > 0.41f)
        {
            m_NewHeroSkeletonGraphic.gameObject.SetActive(true);
            m_NewHeroSkeletonGraphic.AnimationState.SetAnimation(0, "In", false);
            m_IntroAnimationTimer = 0;
            m_IntroAnimationDone = true;

            for (int i = 0; i < m_IntroAnimationFadeInText.Length; i++)
            {
                // Only alpha changes, to 1 over 0.5 s; the text keeps its RGB.
                m_IntroAnimationFadeInText[i].DOColor(new Color(m_IntroAnimationFadeInText[i].color.r, m_IntroAnimationFadeInText[i].color.g, m_IntroAnimationFadeInText[i].color.b, 1), .5f);
            }
        }

        // While the timer is still negative (the delay), nothing moves; e.g. a 0.2 s delay starts
        // motion 0.2 s after Setup and finishes about 0.61 s after it.
        if (m_IntroAnimationTimer > 0)
        {
            if (!m_AvatarAnimationDone)
            {
                m_CharacterImage.myImg.DOColor(new Color(1f, 1f, 1f, 1f), .4f);
                m_AvatarAnimationDone = true;
            }
            m_AnimationTarget.localScale = new Vector3(m_ScaleAnimationCurve.Evaluate(m_IntroAnimationTimer), m_ScaleAnimationCurve.Evaluate(m_IntroAnimationTimer), 1f);
            // Y rotation is 180 degrees times the rotation curve at the current time.
            m_AnimationTarget.localEulerAngles = new Vector3(1, 180f * m_YRotationAnimationCurve.Evaluate(m_IntroAnimationTimer), 1f);
        }
    }

    public void Setup(Character character, int unlockLevel, ItemSelected onItemSelected, bool playIntroAnim, float intoDelay = 0f)
    {
        m_Character = character;
        m_ItemSelectedCallBack = onItemSelected;
        m_PlayIntroAnimation = playIntroAnim;
        // A negative start value makes the timer count up through the delay before the animation
        // begins.
        m_IntroAnimationTimer = -intoDelay;
        m_IntroAnimationDone = false;
        m_AvatarAnimationDone = false;
        m_AnimationEnded = false;
        m_NewHeroSkeletonGraphic.gameObject.SetActive(false);

        // Lock, greyscale and progress are reset so calling Setup again on the same tile gives no
        // stale state.
        m_ProgressBar.SetCurrentFill(0f);
        m_IsLocked = false;
        m_Desaturator.SetGreyscaled(false);
        m_LockContainer.SetActive(false);

        m_RarityText.text = m_Character.localizedDisplayRarity.ToUpper();
        m_TokenBackground.SetSprite(string.Format("UI_Eco_{0}Token", m_Character.affinity));
        // Requires a menu_Shop among this tile's parents to supply the rarity sprite.
        m_RarityBackground.sprite = GetComponentInParent<menu_Shop>().GetRaritySprite((int)m_Character.rarity);
        m_LevelUnlockText.text = string.Format("{0} {1} {2}", ScriptLocalization.TXT_SCRIPTS_HeroPicker_UnlocksAt, ScriptLocalization.TXT_UI_Generic_Level.ToLower(), unlockLevel);

        m_CharacterImage.SetSprite(m_Character.image);

        m_StoreRarityData = StoreRarityRate.ByRarity((int)m_Character.rarity);

        // Missing rarity data is only logged; setup continues.
        if (m_StoreRarityData == null)
        {
            Debug.LogError($"Shop_HeroDealItem.Setup: Could not find store rarity data for rarity {character.rarity}.");
        }

        SetupValues();

        // The lock is applied after SetupValues, so a locked tile still shows token progress.
        if (BlitzHelper.currentUser.GetLevel() < unlockLevel)
        {
            m_LockContainer.SetActive(true);
            m_Desaturator.SetGreyscaled(true);
            m_IsLocked = true;
        }


        // Alpha is zeroed only when the intro will run, because locked tiles take Update's early
        // return and would never fade back in.
        if (playIntroAnim && !m_IsLocked)
        {
            Color c = m_CharacterImage.myImg.color;
            c.a = 0;
            m_CharacterImage.myImg.color = c;

            for (int i = 0; i < m_IntroAnimationFadeInText.Length; i++)
            {
                c = m_IntroAnimationFadeInText[i].color;
                c.a = 0;
                m_IntroAnimationFadeInText[i].color = c;
            }
        }
    }

    /// <summary>
    /// Shows owned tokens against the rank-up cost: 15 owned of 20 gives "15/20" and fill 0.75, and
    /// 30 of 20 gives "30/20" with the fill clamped to 1. With no token entry the text shows 0
    /// owned; with no rank data it shows "0/?".
    /// </summary>
    private void SetupValues()
    {
        GSCharacterRankUp rank = GSCharacterRankUp.GetRankUpCosts(m_Character);
        if (rank != null && BlitzHelper.currentUser.items.ContainsKey(m_Character.tokenItemID))
        {
            m_TokenProgressText.text = $"{BlitzHelper.currentUser.items[m_Character.tokenItemID]}/{rank.tokenQuantity}";
            // The float cast keeps the division fractional.
            m_RankProgressValue = Mathf.Clamp((float)BlitzHelper.currentUser.items[m_Character.tokenItemID] / rank.tokenQuantity, 0, 1);
            m_ProgressBar.SetCurrentFill(m_RankProgressValue);
        }
        else
        {
            m_ProgressBar.SetCurrentFill(0);
            m_TokenProgressText.text = $"{0}/{(rank == null ? "?" : rank.tokenQuantity.ToString())}";
        }
    }

    private void OnButtonClicked()
    {
        // The sound plays even on locked tiles, before the lock check.
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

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
