using System.Collections.Generic;
using UnityEngine.UI;

// One status effect panel: its icon, the count of stacked effects and its tooltip.
public partial class DMStatusPanel
{
    public SpriteSwapper m_SpriteSwapper;
    public Text m_NumberOfEffectsTxt;
    public TooltipButton m_TooltipButton;

    private List<Effect> m_StatusEffects = new List<Effect>();
}
