/*
 * Builds one dice item entry per event item by cloning a template under a container and passing
 * each entry its item and the resource name.
 */
using UnityEngine;

public partial class EventProgressionDiceEventTracker : MonoBehaviour
{
	[SerializeField]
	private GameObject m_ExampleDiceItem;
	[SerializeField]
	private RectTransform m_DiceItemParent;

	private DiceEvent m_EventData;
	private string m_LocalizedResourceName;

	public void Setup(DiceEvent eventData, string localizedResourceName)
	{
		m_EventData = eventData;
		m_LocalizedResourceName = localizedResourceName;

		for (int i = 0; i < m_EventData.items.Count; i++)
		{
			var diceItemObject = GameObject.Instantiate<GameObject>(m_ExampleDiceItem);
			// Passing false keeps the clone's local layout instead of its world position.
			diceItemObject.transform.SetParent(m_DiceItemParent, false);

			var dice = diceItemObject.GetComponent<EventProgressionDiceEventItem>();
			dice.Setup(m_EventData.items[i], localizedResourceName);
		}

		// The template is hidden only after cloning, so the copies stay active.
		m_ExampleDiceItem.SetActive(false);
	}
}
