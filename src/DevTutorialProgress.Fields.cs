using UnityEngine;
using UnityEngine.UI;

// The dev panel and its field for the intro tutorial progress.
public partial class DevTutorialProgress
{
	public GameObject m_DevPanel;
	public InputField m_DevProgressInputField;
}
