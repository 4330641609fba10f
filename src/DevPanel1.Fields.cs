using UnityEngine.UI;

// The dev panel's unit id field.
public partial class DevPanel1
{
	public InputField unitIDInput;
}
