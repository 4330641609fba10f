using UnityEngine;
using UnityEngine.UI;

// What covers a skill button that cannot be used: the silence, lock or cooldown icon and the
// turns left.
public partial class SkillUnuseablePanel
{
    public UIDesaturater m_Desaturater;
    public GameObject mSilencedIcon;
    public GameObject mSkillLockedIcon;
    public GameObject mCooldownIcon;
    public Text mTurnsUntilUseableText;
}
