using UnityEngine;

// The action a combo partner plays on top of the first action, and the addons shown on it.
public partial class AdditionalAttackOverride
{
	public partial class ActionSingleAddon
	{
		public ActionBasicAddon addon;
		public float delay;
	}

	public ActionController actionPrefab;
	public ActionSingleAddon[] addons;
}
