using UnityEngine.UI;

// The message and the crown price of the missing coins.
public partial class menu_OutOfCoins
{
	public Text m_MessageText;
	public Text m_CrownCostText;

	private int m_MissingCoins;
	private int m_CrownCost;
}
