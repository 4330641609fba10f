/*
 * Keeps a UI rect on screen. When enabled or asked to, it measures its screen rect. If any edge
 * lies outside the screen, it tries each option transform in order and moves to the first position
 * that keeps the rect fully visible. RepositionAllChildren runs this for every instance under a
 * transform.
 */
using UnityEngine;

public class UIDontGoOffScreen : MonoBehaviour
{
	[SerializeField] RectTransform[] m_RepositionOptions = new RectTransform[0];
	RectTransform m_RectTransform;

	public static void RepositionAllChildren(Transform transform)
	{
		UIDontGoOffScreen[] children = transform.GetComponentsInChildren<UIDontGoOffScreen>();
		for(int i = 0; i < children.Length; i++)
		{
			children[i].Reposition();
		}
	}

	public void Reposition()
	{
		if(!isActiveAndEnabled)
		{
			return;
		}

		Canvas canvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);
		if(canvas == null)
		{ 
			return;
		}

		if(m_RectTransform == null)
		{
			m_RectTransform = transform as RectTransform;
		}

		Rect screenRect = new Rect(0f, 0f, Screen.width, Screen.height);
		Rect testRect = Core.Util.ScreenRectForRectTransform(m_RectTransform, canvas);

		if(IsOnScreen(screenRect, testRect))
		{
			return;
		}

		//try one of the options
		for(int i = 0; i < m_RepositionOptions.Length; i++)
		{
			// The option's rect is resized to this rect and shifted by this rect's pivot,
			// modelling this rect placed there. A pivot of (1, 0.5) on a 100-wide rect moves the
			// center 50 left.
			Rect newRect = Core.Util.ScreenRectForRectTransform(m_RepositionOptions[i], null);
			newRect.size = testRect.size;
			newRect.center -= new Vector2((m_RectTransform.pivot.x - 0.5f) * testRect.width, (m_RectTransform.pivot.y - 0.5f) * testRect.height);

			if(IsOnScreen(screenRect, newRect))
			{
				// If no option fits, the loop ends and the position stays unchanged.
				m_RectTransform.position = m_RepositionOptions[i].position;
				return;
			}
		}
	}

	bool IsOnScreen(Rect screenRect, Rect rect)
	{
		// Touching a screen edge counts as on screen; sticking out by any amount does not.
		return (rect.xMin >= screenRect.xMin && rect.xMax <= screenRect.xMax && rect.yMin >= screenRect.yMin && rect.yMax <= screenRect.yMax);
	}

	void OnEnable()
	{
		Reposition();
	}
}
