/*
 * Tutorial overlay that limits what the player can touch and see. SetAllowedButtons turns on a
 * raycast-blocking image and stores the allowed UI types. While that array is set, Update raycasts
 * each left click and forwards it to any UITutorialStateHandler under the pointer whose types
 * match. ClearUITutorialRequiredTarget ends this. The other members position a focus gradient,
 * show one of two property dialogs, fade a black cover and notify SpecialActionComplete listeners.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class IntroTutorialOverlay : MonoBehaviour 
{
	public void SetUseSafeZone(bool useSafeZone)
	{
		// Returns early when the elements already sit under the requested parent; the comparison
		// is true when both sides agree, whether both are true or both are false.
		if(useSafeZone == (m_TutorialElements.parent == m_SafeZoneParent))
		{
			return;
		}

		if(useSafeZone)
		{
			// worldPositionStays is false, so the elements keep their local layout values and
			// re-fit inside the new parent.
			m_TutorialElements.SetParent(m_SafeZoneParent, false);
		}
		else
		{
			m_TutorialElements.SetParent(m_FullscreenParent, false);
		}
	}

	void Update()
	{
		// Runs only while SetAllowedButtons has stored a type array. The blocker swallows normal
		// clicks, so this manual raycast is how allowed buttons still receive them.
		if (Input.GetMouseButtonDown(0) && allowedButtons != null) 
		{
			PointerEventData eventData = new PointerEventData(EventSystem.current);
			// -1 is the pointer id Unity's event system uses for the left mouse button.
			eventData.pointerId = -1;
			eventData.position = Input.mousePosition;
			List<RaycastResult> raycastResults = new List<RaycastResult>();

			if (eventData != null) 
			{
				if(EventSystem.current != null) 
				{
					// RaycastAll collects every UI hit under the pointer, not just the topmost, so
					// a handler lying beneath the blocker is still found.
					EventSystem.current.RaycastAll(eventData, raycastResults);
					if (raycastResults.Count > 0)
					{
						bool didClickTrigger = false;
						bool didSeeHandler = false;
						foreach (RaycastResult result in raycastResults)
						{
							// Need to so this first,because there are elements on the SAME GameObject That will invoke OnClick about 10 times if we just do GetEvents
							if(result.gameObject.GetComponent<UITutorialStateHandler>() != null)
							{
                                UITutorialStateHandler stateHandler = result.gameObject.GetComponent<UITutorialStateHandler>();
								if (stateHandler != null)
								{
									didSeeHandler = true;
								}
								// Invokes the handler once per matching pair, so a handler whose
								// types match two allowed entries is clicked twice for one press.
								foreach (UITutorialType type in allowedButtons)
								{
									foreach (UITutorialType seenTypes in stateHandler.MyUITypes)
									{
										if (seenTypes == type)
										{
                                            stateHandler.InvokeClickTargetButton();
											didClickTrigger = true;
										}
									}
								}
								
							}
						}
					}
				}
			}
		}


	}


    // **************************************************** //
    public void Focus(Vector2 anchorPosition, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector3 scale, string text = null)
    {
        focusGradient.SetActive(true);
        // The text container is shown only when text is passed; with null text the old label is
        // left unchanged but hidden.
        focusGradientTextContainer.SetActive(text != null);
        if (text != null)
            txtFocusGradient.text = text;

        // Anchors and pivot are set before anchoredPosition because that position is measured
        // relative to them.
        RectTransform rt = focusGradient.GetComponent<RectTransform>();
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.pivot = pivot;
        rt.anchoredPosition = anchorPosition;
        rt.localScale = scale;
    }

	// **************************************************** //
	public void HideFocus()
	{
        focusGradient.SetActive(false);
	}

	public void SetAllowedButtons(UITutorialType[] uiTypes)
	{
		tutorialInputBlocker.gameObject.SetActive(true);
		allowedButtons = uiTypes;
		tutorialInputBlocker.raycastTarget = true;
	}

	public void ClearUITutorialRequiredTarget()
	{
		// The blocker stays active but stops catching raycasts, so clicks pass through; Update
		// stops forwarding clicks because allowedButtons is now null.
		allowedButtons = null;
		tutorialInputBlocker.raycastTarget = false;
	}


    // **************************************************** //
    public void ShowSpecialActionPropertyDialog(bool strongOrWeak, Vector2 anchoredPosition)
    {
        // Exactly one of the two dialogs is visible afterwards, moved to anchoredPosition.
        if(strongOrWeak)
        {
            specialActionPropertyDialog_Strong.SetActive(true);
            specialActionPropertyDialog_Weak.SetActive(false);

            RectTransform rt = specialActionPropertyDialog_Strong.transform as RectTransform;
            rt.anchoredPosition = anchoredPosition;
        }
        else
        {
            specialActionPropertyDialog_Strong.SetActive(false);
            specialActionPropertyDialog_Weak.SetActive(true);

            RectTransform rt = specialActionPropertyDialog_Weak.transform as RectTransform;
            rt.anchoredPosition = anchoredPosition;
        }
    }

	// **************************************************** //
	public void SetOverlayBlack()
	{
		// Keeps the cover's RGB and sets only its alpha to fully opaque.
		blackCover.color = new Color(blackCover.color.r, blackCover.color.g, blackCover.color.b, 1f);
	}

	// **************************************************** //
	public IEnumerator FadeOverlay(float alpha, float duration)
	{
		Debug.LogWarning("!!!!!!!!!!!!!!!!!!!!!!!! [INTRO FADING OVERLAY]: currentAlpha: " + blackCover.color.a.ToString() + " targetAlpha: " + alpha.ToString() + " duration: " + duration.ToString());
		if (alpha == blackCover.color.a)
		{
			yield break;
		}
		// The fade is linear in time: from alpha 0 to 1 over 2 seconds, alpha is 0.25 after 0.5
		// seconds.
		float time = Time.time;
		Color c = blackCover.color;
		float startAlpha = blackCover.color.a;
		float alphaChange = alpha - startAlpha;
		// manually check input so that the rest of the app isn't halted
		while (!Input.GetMouseButtonDown(0))
		{
			float elapsed = Time.time - time;
			c.a = startAlpha + (elapsed / duration) * alphaChange;
			blackCover.color = c;
			if (elapsed >= duration)
			{
				break;
			}
			yield return null;
		}
		// Snaps to the exact target, because the last step can overshoot once elapsed passes
		// duration, or can be cut short by a click.
		c = blackCover.color;
		c.a = alpha;
		blackCover.color = c;
	}

	// **************************************************** //
	public void ButtonOverlayPressed()
	{
		overlayButtonPressed = true;
	}

    /// <summary>
    /// ButtonMap and ButtonBack both invoke this with no arguments before hiding their own button.
    /// </summary>
    public OnSpecialActionComplete SpecialActionComplete;

    // **************************************************** //
    public void ButtonMap()
    {
        if (SpecialActionComplete != null)
            SpecialActionComplete();

        specialActionMap.SetActive(false);
    }

    // **************************************************** //
    public void ButtonBack()
    {
        if (SpecialActionComplete != null)
            SpecialActionComplete();

        specialActionBack.SetActive(false);
    }
}
