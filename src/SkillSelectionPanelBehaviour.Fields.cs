using System.Collections.Generic;
using UnityEngine;

// The skill bar: its buttons, the marker on the chosen one, the tooltips it opens (what a skill
// does, and why it cannot be used) and how presses on it are read.
public partial class SkillSelectionPanelBehaviour
{
    public SkillButtonBehavior[] mSkillButtons = new SkillButtonBehavior[0];
    public GameObject mSelectionIndicatorPrefab;
    public RectTransform mSelectionIndicator;
    public Tooltip mSkillInfoTooltip;
    public Tooltip mUnuseableSkillTooltip;
    public string mSilenceTooltipID;
    public string mSkillLockTooltipID;
    public string mCooldownTooltipID;
    public float mTooltipDisplayDuration;
    public float mPressDuration;
    public float mPressedScale = 1f;

    public bool tutorialSkillSelected;

    private List<Skill> mSkillData = new List<Skill>();
    private int mSeletedIndex = -1;
}
