using UnityEngine.UI;

// The message telling how many crowns are missing.
public partial class menu_OutOfCrowns
{
	public Text m_MessageText;

	private int m_MissingCrowns;
}
