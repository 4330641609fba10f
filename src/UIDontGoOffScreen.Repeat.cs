/*
 * Keeps a UI element fully on screen. On enable, or when asked, it measures its screen rectangle.
 * If any edge leaves the screen, it moves the element to the first of several candidate positions
 * where it would fit.
 */
using UnityEngine;
using Core;

public partial class UIDontGoOffScreen : MonoBehaviour
{
	public static void RepositionAllChildren(Transform transform)
	{
		UIDontGoOffScreen[] dontOffScreen = transform.GetComponentsInChildren<UIDontGoOffScreen>();
		foreach (UIDontGoOffScreen dont in dontOffScreen)
		{
			dont.Reposition();
		}
	}

	public void Reposition()
	{
		if (!isActiveAndEnabled)
			return;

		Canvas canvas = transform.GetComponentInHighestParent<Canvas>();
		if (canvas == null)
			return;

		if (m_RectTransform == null)
			m_RectTransform = transform as RectTransform;

		Rect screenRect = new Rect(0f, 0f, Screen.width, Screen.height);
		Rect currentRect = m_RectTransform.ScreenRectForRectTransform(canvas);
		if (IsOnScreen(screenRect, currentRect))
			return;

		// If no candidate fits, the element stays where it is.
		for (int i = 0; i < m_RepositionOptions.Length; ++i)
		{
			Rect testRect = m_RepositionOptions[i].ScreenRectForRectTransform();
			testRect.size = currentRect.size;
			// Candidate rects are centred on the option, so shifting by the pivot offset lines
			// them up with where this element's pivot would sit. For example, pivot x 1 and width
			// 200 moves the centre 100 to the left.
			testRect.center = testRect.center - new Vector2((m_RectTransform.pivot.x - 0.5f) * currentRect.width, (m_RectTransform.pivot.y - 0.5f) * currentRect.height);
			if (IsOnScreen(screenRect, testRect))
			{
				m_RectTransform.position = m_RepositionOptions[i].position;
				break;
			}
		}
	}

	private bool IsOnScreen(Rect screenRect, Rect rect)
	{
		return rect.xMin >= screenRect.xMin && rect.xMax <= screenRect.xMax && rect.yMin >= screenRect.yMin && rect.yMax <= screenRect.yMax;
	}

	void OnEnable()
	{
		Reposition();
	}
}
