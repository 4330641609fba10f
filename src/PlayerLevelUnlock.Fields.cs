using UnityEngine;

// The feature whose unlock level gates the object, whether the gate is turned round, whether a
// button is hidden instead of greyed out, and the objects destroyed once the feature is open.
public partial class PlayerLevelUnlock
{
	public string feature;
	public bool opposite;
	public bool alwaysSetInactive;
	public GameObject[] goDestroyArr;
}
