using UnityEngine.UI;

// The text that shows the app version.
public partial class VersionNumber
{
	public Text m_VersionText;
}
