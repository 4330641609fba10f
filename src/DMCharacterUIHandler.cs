/*
 * Runs the battle HUD for one character slot, made up of a health bar, a status bar, strong/weak
 * indicators and optional health text. Initialize moves these elements under their own parent
 * objects and keeps them in paired lists of transforms and tints, which are then positioned, faded
 * and reordered as a group. SetBattleCharacter and ClearBattleCharacter keep a two-way link, with
 * the character's currentUIHandler pointing back to this handler. Each frame, Update decides
 * visibility, moves the group to the character's overhead point on the canvas, and sets whether
 * the select button is interactable. Initialize fills the lists that later calls walk, so it
 * should run before the first Update.
 */
using UnityEngine;

public partial class DMCharacterUIHandler : MonoBehaviour
{
    public void Initialize()
    {
        // The select button starts disabled, and Update enables it only when target selection
        // allows it.
        this.SetSelectable(false);
        // The elements no longer sit under this object, so this list is the only way the other
        // methods reach them.
        this.m_HandledTransforms.Add(this.m_HealthBar.transform);
        this.m_HealthBar.transform.SetParent(this.m_HealthBarParent, false);
        // The health text joins the group only if it exists and repositioning is allowed.
        if (this.m_HealthText != null && !this.m_DontReposition)
        {
            this.m_HandledTransforms.Add(this.m_HealthText.transform);
            this.m_HealthText.transform.SetParent(this.m_HealthTextParent, false);
        }
        this.m_HandledTransforms.Add(this.m_StatusBar.transform);
        this.m_StatusBar.transform.SetParent(this.m_StatusBarParent, false);
        this.m_HandledTransforms.Add(this.m_StrongWeakIndicators.transform);
        this.m_StrongWeakIndicators.transform.SetParent(this.m_IndicatorParent, false);
        // Each element gets a UITintable, which is added if missing, so m_HandledTints matches
        // m_HandledTransforms index for index. Elements start inactive and FadeIn switches them
        // on. In raid events each one is scaled separately because it no longer inherits this
        // object's scale.
        for (int i = 0; i < this.m_HandledTransforms.Count; i++)
        {
            UITintable uitintable = this.m_HandledTransforms[i].GetComponent<UITintable>();
            if (uitintable == null)
            {
                uitintable = this.m_HandledTransforms[i].gameObject.AddComponent<UITintable>();
            }
            this.m_HandledTints.Add(uitintable);
            this.m_HandledTransforms[i].gameObject.SetActive(false);
            if (BattleInitData.isRaidEvent)
            {
                this.m_HandledTransforms[i].localScale = Vector3.one * DMCharacterUIHandler.RAID_EVENT_SCALE;
            }
        }
        if (BattleInitData.isRaidEvent)
        {
            base.transform.localScale = Vector3.one * DMCharacterUIHandler.RAID_EVENT_SCALE;
        }
    }
    public void SetBattleCharacter(BattleCharacter battleCharacter)
    {
        if (battleCharacter == null)
        {
            Debug.LogError("DMCharacterUIHandler.SetBattleCharacter: Null battleCharacter", null);
            return;
        }
        // Rebinding the same character returns early, so its indicator state is kept.
        if (battleCharacter == this.m_BattleCharacter)
        {
            return;
        }
        // The previous character is unlinked so it stops pointing at this handler.
        if (this.IsInUse())
        {
            this.m_BattleCharacter.currentUIHandler = null;
        }
        this.m_BattleCharacter = battleCharacter;
        this.m_BattleCharacter.currentUIHandler = this;
        this.m_HealthBar.SetBattleCharacter(battleCharacter);
        this.m_StatusBar.SetBattleCharacter(battleCharacter);
        this.m_StrongWeakIndicators.ClearBonusDamageEffects();
        if (this.propertyImage != null)
        {
            this.propertyImage.SetSprite(battleCharacter.character.affinityImage, false);
        }
        if (m_NameText != null && battleCharacter != null && battleCharacter.character != null)
        {
            m_NameText.text = battleCharacter.character.localizedDisplayName;
        }
    }
    public void SetSelectable(bool selectable)
    {
        if (this.m_SelectCharacterButton == null)
        {
            return;
        }
        this.m_SelectCharacterButton.interactable = selectable;
    }
    public void ButtonSelectCharacter()
    {
        BattleManager.Instance().charClicked(this.m_BattleCharacter);
    }
    public Vector2 GetTutorialAffinityAnchor()
    {
                return this.m_StrongWeakIndicators.GetTutorialAffinityAnchor();
    }
    /// <summary>
    /// The RectTransform is cached on first use. If this object has none, the last stored rect is
    /// returned unchanged. For example, a 100..200 slot becomes 100..300 for a hero. For an enemy,
    /// moving xMin to 0 widens the rect to 200, so xMax grows by 40 and the result is 0..240.
    /// </summary>
    public Rect CalculateBounds()
    {
        if (this.m_RectTransform == null)
        {
            this.m_RectTransform = base.transform as RectTransform;
        }
        Rect result;
        if (this.m_RectTransform == null)
        {
            result = this.m_ScreenRect;
        }
        else
        {
            this.m_ScreenRect = Core.Util.ScreenRectForRectTransform(this.m_RectTransform, null);

            // Add some ui space for affinity expand to the side of the slot.
            if (GetBattleCharacter().isHeroTeam)
            {
                this.m_ScreenRect.xMax += this.m_ScreenRect.width;
            }
            else
            {
                this.m_ScreenRect.xMin -= this.m_ScreenRect.width;
                this.m_ScreenRect.xMax += this.m_ScreenRect.width * 0.2f;
            }

            result = this.m_ScreenRect;
        }
        return result;
    }
    /// <summary>
    /// Returns the rect from the last CalculateBounds call without recomputing it.
    /// </summary>
    public Rect GetBounds()
    {
        return this.m_ScreenRect;
    }
    public void ClickProperty()
    {
                Tooltip.Get().OpenTooltip(m_BattleCharacter.character.currentAffinity);
    }
    public void ClearBattleCharacter()
    {
        if (this.IsInUse())
        {
            this.m_BattleCharacter.currentUIHandler = null;
        }
        this.m_BattleCharacter = null;
        this.m_HealthBar.ClearBattleCharacter();
        this.m_StatusBar.ClearBattleCharacter();
        this.m_StrongWeakIndicators.ClearBonusDamageEffects();
        this.SetSelectable(false);
    }
    /// <summary>
    /// Each handled element moves to the start of its parent's child list, so it draws beneath its
    /// siblings.
    /// </summary>
    public void SetAsFirstSibling()
    {
        foreach (Transform handledTransform in this.m_HandledTransforms)
        {
            handledTransform.transform.SetAsFirstSibling();
        }
    }
    public void ShowBonusDamageEffect(float damgeModifier)
    {
        this.m_StrongWeakIndicators.ShowBonusDamageEffect(damgeModifier);
    }
    public void EndPreview()
    {
        if (this.m_BattleCharacter != null)
        {
            this.m_BattleCharacter.character.EndPreview();
        }
    }
    public void StartNewPreview()
    {
        if (this.m_BattleCharacter != null)
        {
            this.m_BattleCharacter.character.StartNewPreview();
        }
    }
    public void ClearBonusDamageEffects()
    {
        this.m_StrongWeakIndicators.ClearBonusDamageEffects();
    }
    public BattleCharacter GetBattleCharacter()
    {
        return this.m_BattleCharacter;
    }
    public bool IsInUse()
    {
        return this.m_BattleCharacter != null;
    }
    public void PositionUI()
    {
        // Positioning is skipped when repositioning is disabled or no character is bound.
        bool skipPositioning = this.m_DontReposition || this.m_BattleCharacter == null;
        if (!skipPositioning)
        {
            Canvas componentInHighestParent = Core.Util.GetComponentInHighestParent<Canvas>(base.transform);
            bool noCanvas = componentInHighestParent == null;
            if (!noCanvas)
            {
                // The handled elements live under other parents, so each one is given the same
                // projected position as this object.
                Vector3 fixedOverheadPoint = this.m_BattleCharacter.battleChar.GetFixedOverheadPoint(0f);
                Vector3 position = Core.Util.ProjectOntoCanvas(fixedOverheadPoint, componentInHighestParent, 0f);
                base.transform.position = position;
                foreach (Transform handledTransform in this.m_HandledTransforms)
                {
                    handledTransform.position = position;
                }
            }
        }
    }
    private void FadeIn()
    {
        // Alpha resets to zero only when no fade is running, so a fade-out that gets interrupted
        // continues from its current alpha.
        foreach (UITintable uitintable in this.m_HandledTints)
        {
            uitintable.gameObject.SetActive(true);
            if (!uitintable.IsFading())
            {
                uitintable.SetAlpha(0f);
            }
            uitintable.StartFadeIn(DMCharacterUIHandler.FADE_DURATION, null);
        }
    }
    private void FadeOut()
    {
        for (int i = 0; i < this.m_HandledTints.Count; i++)
        {
            // The index is copied so that each callback deactivates its own element once its
            // fade-out finishes.
            int idx = i;
            this.m_HandledTints[idx].StartFadeOut(DMCharacterUIHandler.FADE_DURATION, delegate
            {
                this.m_HandledTints[idx].gameObject.SetActive(false);
            });
        }
    }
    private void SetVisible()
    {
        // A dead character is hidden only when both the data and the death handler report death
        // and the health bar has finished animating. An active preview keeps it shown unless the
        // preview itself is a death, or if the revive is blocked.
        bool hideAsDead = this.m_BattleCharacter != null && this.m_BattleCharacter.character != null && this.m_BattleCharacter.character.isDead && this.m_BattleCharacter.deathHandler.IsDead() && !this.m_HealthBar.IsUpdating();
        bool keptByPreview = this.m_BattleCharacter != null && this.m_BattleCharacter.character.InPreview() && (!this.m_BattleCharacter.character.IsDeadPreview() || this.m_BattleCharacter.character.IsRevivedBlockedPreview());
        hideAsDead = (hideAsDead && !keptByPreview);
        bool shouldBeVisible = !this.m_Hide && this.m_BattleCharacter != null && !hideAsDead;
        // Fades start only when visibility changes, so calls on every frame do not restart them.
        if (shouldBeVisible != this.m_Visible)
        {
            this.m_Visible = shouldBeVisible;
            if (this.m_Visible)
            {
                this.FadeIn();
            }
            else
            {
                this.FadeOut();
            }
        }
    }
    private void Update()
    {
        this.SetVisible();
        this.PositionUI();
        // Selectability is recomputed every frame from the selection state and the bound
        // character's isValidTarget.
        this.SetSelectable(TargetSelectionManager.AllowSelection() && this.m_BattleCharacter != null && this.m_BattleCharacter.isValidTarget);
    }
    /// <summary>
    /// Fades last 0.25 seconds, and raid-event UI is drawn at 0.6 scale.
    /// </summary>
    static DMCharacterUIHandler()
    {
        DMCharacterUIHandler.FADE_DURATION = 0.25f;
        DMCharacterUIHandler.RAID_EVENT_SCALE = 0.6f;
    }
}
