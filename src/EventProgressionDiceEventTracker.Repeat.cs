/*
 * Builds the dice-event item list. Each event item gets its own clone of the template row, set up
 * with that item and the resource name.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class EventProgressionDiceEventTracker : MonoBehaviour
{
	public void Setup(DiceEvent eventData, string localizedResourceName)
	{
		m_EventData = eventData;
		m_LocalizedResourceName = localizedResourceName;

		for (int i = 0; i < m_EventData.items.Count; ++i)
		{
			GameObject itemObject = GameObject.Instantiate(m_ExampleDiceItem);
			itemObject.transform.SetParent(m_DiceItemParent, false);

			EventProgressionDiceEventItem item = itemObject.GetComponent<EventProgressionDiceEventItem>();
			item.Setup(m_EventData.items[i], m_LocalizedResourceName);
		}

		// The template is hidden only after the loop, so the clones keep its active state.
		m_ExampleDiceItem.SetActive(false);
	}
}
