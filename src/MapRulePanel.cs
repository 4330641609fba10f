/*
 * Shows a map's rule tooltip in a zooming panel when GSTooltip allows it, and marks the rule as
 * seen when the close button is pressed.
 */
using UnityEngine;

public partial class MapRulePanel : MonoBehaviour
{
	public void DisplayMapRule(GSMap map)
	{
		if (!GSTooltip.CanTooltipBeShown(map.m_RuleTooltipID))
			return;
		
		m_DisplayedMapRule = GSTooltip.ByID (map.m_RuleTooltipID);

		ZoopAnimation.StartZoop(gameObject, true, null);
	}

	public bool IsDisplayingRule()
	{
		return (m_DisplayedMapRule != null);
	}

	public void ButtonClose()
	{
		// Expects a rule on display, as set by DisplayMapRule.
		m_DisplayedMapRule.MarkAsSeen();
		m_DisplayedMapRule = null;

		ZoopAnimation.StartZoop(gameObject, false, null);
	}

	void Awake()
	{
		// Awake hides the panel unless a rule was set before it ran.
		if (!IsDisplayingRule())
			gameObject.SetActive(false);
	}
}
