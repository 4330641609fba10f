using UnityEngine.UI;

// The team skill's icon, name, description and the overlay shown when it can't be used.
public partial class TeamPanelSkill
{
	public Image icon;
	public Text displayName;
	public Text description;
	public SkillUnuseablePanel skillUnuseablePanel;
}
