/*
 * Speech bubble that follows one battle character on screen. DisplayDialogue fills and sizes it.
 * Update then keeps it over the character, waits out the response delay and fades it in. After the
 * duration it calls EndDialogue, which fades the bubble out and deactivates it. Only one dialogue
 * runs at a time, and losing the character ends it.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public partial class DialoguePanel : MonoBehaviour
{
	public bool IsActive()
	{
		return m_IsActive;
	}

	public void DisplayDialogue(BattleCharacter character, string text, float duration, float responseDelay)
	{
		if (m_IsActive)
		{
			Debug.LogError("DialoguePanel.DisplayDialogue: Cannot display new dialogue while panel is already active.");
			return;
		}

		m_IsActive = true;
		m_Timer = 0.0f;

		m_FadingIn = true;

		m_FadingOut = false;
		m_FadeTimer = 0.0f;

		m_BattleChar = character.GetComponentInChildren<BattleChar>();

		// The dialogue still starts. Update then sees the null character and calls EndDialogue on
		// the next frame.
		if (m_BattleChar == null)
		{
			Debug.LogError(string.Format("DialoguePanel.DisplayDialogue: Could not find battle character in heirarchy of character {0}.", character.gameObject.name));
		}

		m_Text.text = text;
		m_Duration = duration;
		m_ResponseDelay = responseDelay;

		SetTeam(character.isHeroTeam);

		//Resize to fit text
		TextGenerator textGen = new TextGenerator();

		float canvasScale = Core.Util.GetCanvasScale(m_Text.rectTransform);

		var extents = m_Text.rectTransform.sizeDelta * canvasScale;

		// Override the generation width with the ideal width before
		// querying the preferred width.
		var settings1 = m_Text.GetGenerationSettings(extents);
		// The text's preferred width is measured at IDEAL_WIDTH, then divided by the canvas scale
		// to get back to local units.
		settings1.generationExtents = new Vector2(IDEAL_WIDTH, m_RectTransform.sizeDelta.y);

		float width = textGen.GetPreferredWidth(text, settings1);
		width = width / canvasScale;

		// The width grows to fit the text but never drops below the panel's height, so the bubble
		// is never narrower than it is tall.
		m_RectTransform.sizeDelta = new Vector2(Mathf.Max(m_RectTransform.sizeDelta.y, width), m_RectTransform.sizeDelta.y);
	}

	public void EndDialogue()
	{
		if (m_IsActive == false)
		{
			return;
		}

		m_FadingIn = false;

		m_FadingOut = true;
		// Starts the fade-out at the matching alpha when a fade-in is interrupted. With 0.5 second
		// durations, a fade-in at 0.2 seconds (alpha 0.4) resumes fading out at 0.3 seconds, which
		// is also alpha 0.4.
		m_FadeTimer = (1.0f - Mathf.Clamp01(m_FadeTimer / FADE_IN_DURATION)) * FADE_OUT_DURATION;
	}

	private void SetTeam(bool playerTeam)
	{
		// Used in PositionPanel to shift the bubble one collider radius along the camera's right
		// for heroes, and to the left for enemies.
		m_TeamMultiplyer = playerTeam ? 1.0f : -1.0f;

		if (playerTeam)
		{
			// Heroes pivot on the left edge and mirror the image and text. Enemies pivot on the
			// right edge and are not mirrored.
			m_RectTransform.pivot = new Vector2(0.0f, 0.5f);
			m_Image.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
			m_Text.rectTransform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
		}
		else
		{
			m_RectTransform.pivot = new Vector2(1.0f, 0.5f);
			m_Image.localScale = Vector3.one;
			m_Text.rectTransform.localScale = Vector3.one;
		}
	}

	private void Awake()
	{
		if (m_Tint)
		{
			m_Tint.SetAlpha(0.0f);
		}

		m_Canvas = GetComponentInParent<Canvas>();
		m_RectTransform = GetComponent<RectTransform>();
	}

	private void PositionPanel()
	{
		if (m_BattleChar != null)
		{
			//Position on top of character
			Vector3 worldPos = m_BattleChar.GetFixedOverheadPoint(0.0f) + m_Canvas.worldCamera.transform.right * (m_BattleChar.characterCollider.radius * m_TeamMultiplyer);

			m_RectTransform.position = Core.Util.ProjectOntoCanvas(worldPos, m_Canvas);
		}
	}

	private void FadeOut()
	{
		m_FadeTimer += Time.deltaTime;

		if (m_Tint)
		{
			// Alpha falls linearly from 1 to 0 over FADE_OUT_DURATION.
			m_Tint.SetAlpha(Mathf.Clamp01(1.0f - (m_FadeTimer / FADE_OUT_DURATION)));
		}

		if (m_FadeTimer > FADE_OUT_DURATION)
		{
			m_IsActive = false;
			m_Image.gameObject.SetActive(false);
		}
	}

	private void FadeIn()
	{
		m_Image.gameObject.SetActive(true);
		m_FadeTimer += Time.deltaTime;

		if (m_Tint)
		{
			m_Tint.SetAlpha(Mathf.Clamp01(m_FadeTimer / FADE_IN_DURATION));
		}
	}

	private void Update()
	{
		// Checking m_FadingOut means a lost character triggers EndDialogue only once. If the panel
		// is inactive, EndDialogue returns at once.
		if (m_BattleChar == null && m_FadingOut == false)
		{
			EndDialogue();
		}

		if (!m_IsActive)
		{
			return;
		}

		PositionPanel();

		// While fading out, the dialogue timer is frozen and the fade-in branch below is skipped.
		if (m_FadingOut && m_FadeTimer <= FADE_OUT_DURATION)
		{
			FadeOut();
			return;
		}

		m_Timer += Time.deltaTime;

		// Nothing fades in until the response delay has passed.
		if (m_Timer <= m_ResponseDelay)
		{
			return;
		}

		// With a duration of 3 and a delay of 1, the dialogue ends after 4 seconds. EndDialogue
		// clears m_FadingIn, so FadeIn does not run below.
		if (m_Timer > m_Duration + m_ResponseDelay)
		{
			EndDialogue();
		}

		if (m_FadingIn && m_FadeTimer <= FADE_IN_DURATION)
		{
			FadeIn();
		}
	}

	private static float IDEAL_WIDTH = 220.0f;

	private static float FADE_IN_DURATION = 0.5f;
	private static float FADE_OUT_DURATION = 0.5f;
}
