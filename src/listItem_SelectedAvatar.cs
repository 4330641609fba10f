/*
 * Shows a chosen character's portrait as a floating overlay pinned to an avatar list entry, with a
 * button that passes that character to a registered callback. Setup records the target entry,
 * draws the portrait and animates the overlay in. Each LateUpdate snaps it back onto the target
 * and animates it out when a left click lands outside its rectangle.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;

public class listItem_SelectedAvatar : MonoBehaviour {
	[SerializeField] private SimpleCharacterPortrait m_CharacterPortrait = null;
	[SerializeField] private Button m_SelectButton = null;

	private RectTransform m_RectTransform = null;
	private Transform m_TargetTransform = null;
	private Action<Character> m_OnSelect = null;
	private Character m_Character = null;

	private void Awake() {
		m_RectTransform = transform as RectTransform;
		m_SelectButton.onClick.AddListener(OnSelectButtonClicked);
	}

	private void LateUpdate() {
		if (Input.GetMouseButtonDown(0)) {
			Camera cachedCamera = GetComponentInParent<Canvas>().GetWorldCamera();
			if (!RectTransformUtility.RectangleContainsScreenPoint(m_RectTransform, Input.mousePosition, cachedCamera)) {
				ZoopAnimation.StartZoop(gameObject, false);
			}
		}
		// Setup must run before the first LateUpdate, because m_TargetTransform is only assigned
		// there.
		if (m_RectTransform.position != m_TargetTransform.position) {
			m_RectTransform.position = m_TargetTransform.position;
		}
	}

	public void SetSelectedCallback(Action<Character> callback) {
		m_OnSelect = callback;
	}

	public void Setup(listItem_Avatar target, Character character) {
		m_TargetTransform = target.transform;
		m_Character = character;
		m_CharacterPortrait.InitializeStaticCharacter(m_Character);
		m_RectTransform.position = m_TargetTransform.position;

		ZoopAnimation.StartZoop(gameObject, true);
	}

	private void OnSelectButtonClicked() {
		if (m_OnSelect != null) {
			m_OnSelect(m_Character);
		}
	}
}
