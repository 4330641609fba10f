using System;
using UnityEngine.UI;

// The pet eggs entry of an expandable list: its index in the list, the callback told of toggles,
// and the count of eggs waiting.
public partial class expandListItem_PetEggs
{
	private int m_Index;
	private Action<int> m_Resp;

	public Text m_TxtEggCount;
}
