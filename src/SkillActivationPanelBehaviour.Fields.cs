using UnityEngine;
using UnityEngine.UI;

// The banner that names the skill being used, with its icon.
public partial class SkillActivationPanelBehaviour
{
    public Text skillName;
    public Image skillIcon;

    private CanvasGroup canvasGroup;
}
