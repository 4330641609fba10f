using UnityEngine.UI;

// The boss's name and health bar.
public partial class BossPanelBehaviour
{
	public Text mName;
	public HealthBarBehaviour mHealthBar;
}
