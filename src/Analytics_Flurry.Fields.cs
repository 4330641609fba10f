using UnityEngine;

// The Flurry session keys for each platform, set on the analytics object in the scene.
public partial class Analytics_Flurry
{
	[SerializeField]
	private string iosKey;
	[SerializeField]
	private string androidKey;
}
