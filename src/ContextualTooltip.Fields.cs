using System.Collections.Generic;
using UnityEngine;

// The tooltip prefab, where the tooltips go and how they are offset and spaced (set in the scene),
// the skill and its effects, and the tooltips made for them with their heights.
public partial class ContextualTooltip
{
    public GameObject m_TooltipToInstantiate;
    public RectTransform m_ParentRect;
    public float f_XOffset;
    public float f_YOffset;
    public float f_Spacing;

    private GSSkill m_CurrentSkill;
    private List<GSEffect> effectsForSkill = new List<GSEffect>();
    private List<GSContextualTooltip> tooltipsToDisplay;
    private List<MultiTip> m_InstantiatedTooltips;
    private List<float> tooltipHeights = new List<float>();
}
