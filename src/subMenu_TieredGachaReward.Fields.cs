using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The rewards of a tiered gacha: the boxes shown, one bundle entry each, and the scroll rect that
// only scrolls when there are more than fit.
public partial class subMenu_TieredGachaReward
{
	private List<GSGachaBox> m_BoxDatas;
	private List<listItem_TieredGachaRewardBundle> m_Entries;

	public GameObject m_EntryPrefab;
	public GameObject m_Container;
	public ScrollRect m_ScrollRect;
	public ZoopAnimation m_Zoop;
}
