using UnityEngine.UI;

// One skill in a character's team panel: its icon, name, description and unusable cover.
public partial class TeamPanelSkill
{
    public Image icon;
    public Text displayName;
    public Text description;
    public SkillUnuseablePanel skillUnuseablePanel;
}
