/*
 * Shows a row of skill buttons, tracks the selected skill and shows tooltips for it. Awake
 * subscribes selectSkill to onSkillSelected, so button clicks and the automatic pick in init both
 * go through the same path, which moves the selection indicator and may open tooltips. A long
 * press opens tooltips without changing the selection. init sets the shared state, mSkillData and
 * mSeletedIndex, that the other methods index into.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public partial class SkillSelectionPanelBehaviour : MonoBehaviour
{
    public delegate void skillSelected(int skillID, bool userInitiated);

    public event skillSelected onSkillSelected;

    public void hide()
    {
        gameObject.SetActive(false);
    }

    public void SetAlpha(float alpha)
    {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        cg.alpha = alpha;
        // The tooltip fades take the same alpha, so they dim along with the panel.
        mUnuseableSkillTooltip.m_MainPanel.m_Fade.SetAlpha(alpha);
        mSkillInfoTooltip.m_MainPanel.m_Fade.SetAlpha(alpha);
    }

    public void init(List<Skill> data)
    {
        // Activating first lets Awake run on a first activation, so selectSkill is already
        // subscribed when the event is checked below.
        gameObject.SetActive(true);
        // Resetting to -1 makes the next selection, even of index 0, count as a change in
        // selectSkill, so the indicator is rebuilt.
        mSeletedIndex = -1;
        mSkillData = data;

        for (int i = 0; i < mSkillButtons.Length; ++i)
        {
            // Buttons beyond the data are hidden; with 4 buttons and 2 skills, buttons 2 and 3 go
            // inactive.
            if (i >= mSkillData.Count)
            {
                mSkillButtons[i].gameObject.SetActive(false);
            }
            else
            {
                mSkillButtons[i].mSprite.SetSprite(mSkillData[i].img);
                mSkillButtons[i].gameObject.SetActive(true);
                mSkillButtons[i].interactable = mSkillData[i].IsUseable();
                mSkillButtons[i].m_SkillUnuseablePanel.Initialize(mSkillData[i]);
            }
        }

        if (onSkillSelected != null)
        {
            if (mSkillData.Count > 0)
            {
                for (int i = 0; i < mSkillData.Count; ++i)
                {
                    // Null entries are skipped, and only cooldown is checked, not silence or lock;
                    // if every skill is on cooldown, no event fires and nothing is selected.
                    if (mSkillData[i] != null && mSkillData[i].currentCooldown <= 0) // found first skill off cooldown
                    {
                        onSkillSelected(i, false);
                        break;
                    }
                }
            }
        }
    }

    void Awake()
    {
        onSkillSelected += selectSkill;

        var mySkillButtons = mSkillButtons;
        for (int i = 0; i < mySkillButtons.Length; i++)
        {
            int index = i; // close over `i` in the event handler
            var skillButton = mySkillButtons[i];
            skillButton.SetPressDuration(mPressDuration);
            skillButton.SetPressedScale(mPressedScale);
            skillButton.AddListener_onClick(delegate ()
            {
                onSkillSelected(index, true);
            });
            // A long press only shows tooltips and leaves the selection as it is.
            skillButton.AddListener_onLongPress(delegate ()
            {
                showTooltip(index);
            });
        }
    }

    private void selectSkill(int skillID, bool userInitiated)
    {
        // While the tutorial blocks selection, nothing changes, including the tutorial flag below.
        if (IntroTutorialManager.blockSkillSelection)
            return;

        // Picking the already selected index skips rebuilding the indicator, but a user click
        // still sets the tutorial flag.
        if (mSeletedIndex != skillID)
        {
            mSeletedIndex = skillID;
            setSkillSelected(userInitiated);
        }

        if (userInitiated)
        {
            tutorialSkillSelected = true;
        }
    }

    /// Invoked when the skill has been selected. Can be invoked from either the user or
    /// game logic updating the player's selected skill.
    private void setSkillSelected(bool userInitiated)
    {
        if (mSelectionIndicator != null)
        {
            // The old indicator is destroyed first, so at most one exists at a time.
            Destroy(mSelectionIndicator.gameObject);
        }

        // An index past the button array gets no indicator and no automatic tooltip.
        if (mSelectionIndicatorPrefab != null && mSeletedIndex < mSkillButtons.Length)
        {
            mSelectionIndicator = Instantiate(mSelectionIndicatorPrefab).GetComponent<RectTransform>();
            mSelectionIndicator.SetParent(mSkillButtons[mSeletedIndex].mRectTransform, false);
            // Sibling index 0 draws the indicator first, behind the button's other children.
            mSelectionIndicator.SetSiblingIndex(0);

            if (IntroTutorialManager.hideAutoSkillDescription == false)
            {
                showTooltip(mSeletedIndex);
            }
        }
    }

    private void showTooltip(int skillID)
    {
        // Silence wins over lock, and lock over cooldown; a silenced skill on cooldown shows the
        // silence tooltip. The info tooltip below opens in every case.
        if (mSkillData[skillID].silenceDurationRemaining > 0)
        {
            mUnuseableSkillTooltip.OpenTooltip(mSilenceTooltipID, mTooltipDisplayDuration);
        }
        else if (mSkillData[skillID].lockDurationRemaining > 0)
        {
            mUnuseableSkillTooltip.OpenTooltip(mSkillLockTooltipID, mTooltipDisplayDuration);
        }
        else if (mSkillData[skillID].currentCooldown > 0)
        {
            mUnuseableSkillTooltip.OpenTooltip(mCooldownTooltipID, mTooltipDisplayDuration);
        }
        else
        {
            mUnuseableSkillTooltip.CloseTooltip();
        }

        mSkillInfoTooltip.OpenTooltip(mSkillData[skillID].GenerateTooltip(), mTooltipDisplayDuration);
    }


    public void dismissTooltip()
    {
        mUnuseableSkillTooltip.CloseTooltip();
        mSkillInfoTooltip.CloseTooltip();
    }
}
