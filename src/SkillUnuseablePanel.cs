/*
 * Shows why a skill cannot be used. The panel and greyscale appear only when the skill is
 * unusable, a single icon is picked by priority (silence, then lock, then cooldown), and a turn
 * count is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class SkillUnuseablePanel : MonoBehaviour
{
    public void Initialize(Skill skill)
    {
        gameObject.SetActive(!skill.IsUseable());
        m_Desaturater.SetGreyscaled(!skill.IsUseable());

        mSilencedIcon.SetActive(skill.IsSilenced());
        // The icon checks exclude each other, so at most one icon is active.
        mSkillLockedIcon.SetActive(!skill.IsSilenced()
                                   && skill.IsLocked());
        mCooldownIcon.SetActive(!skill.IsSilenced()
                                && !skill.IsLocked()
                                && skill.IsOnCooldown());

        mTurnsUntilUseableText.gameObject.SetActive(!skill.IsUseable());
        if (skill.silenceDurationRemaining > 0)
        {
            // Silence and lock counts are shown minus one, cooldown as is; a silence of 3 shows
            // "2".
            mTurnsUntilUseableText.text = (skill.silenceDurationRemaining - 1).ToString();
        }
        else if (skill.lockDurationRemaining > 0)
        {
            mTurnsUntilUseableText.text = (skill.lockDurationRemaining - 1).ToString();
        }
        else if (skill.currentCooldown > 0)
        {
            mTurnsUntilUseableText.text = (skill.currentCooldown).ToString();
        }
    }
}
