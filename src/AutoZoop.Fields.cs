using UnityEngine;

// The object zooped each time this one is enabled.
public partial class AutoZoop
{
	public GameObject zoopTarget;
}
