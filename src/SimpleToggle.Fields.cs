using UnityEngine;

// The selected and deselected looks and which one shows first.
public partial class SimpleToggle
{
	public GameObject selected;
	public GameObject deselected;
	public bool defaultOn;
}
