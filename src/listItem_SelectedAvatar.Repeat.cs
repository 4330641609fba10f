/*
 * Pops up a selection card over a chosen avatar tile, follows that tile each frame, and hands the
 * character to a registered callback when its button is pressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public partial class listItem_SelectedAvatar : MonoBehaviour
{
	// Awake
	
	void Awake()
	{
		m_RectTransform = transform as RectTransform;
		m_SelectButton.onClick.AddListener(OnSelectButtonClicked);
	}

	// MonoBehaviour methods
	
	void LateUpdate()
	{
		if (Input.GetMouseButtonDown(0))
		{
			Camera worldCamera = gameObject.GetComponentInParent<Canvas>().GetWorldCamera();
			// Any click outside the card's rectangle, tested against the canvas camera, starts the
			// zoop with false.
			if (!RectTransformUtility.RectangleContainsScreenPoint(m_RectTransform, Input.mousePosition, worldCamera))
			{
				ZoopAnimation.StartZoop(gameObject, false, null);
			}
		}
		
		// Make sure we're in sync with the animated element.
		if (m_RectTransform.position != m_TargetTransform.position)
		{
			// Setup must run before LateUpdate, because the target transform is read every frame.
			m_RectTransform.position = m_TargetTransform.position;
		}
	}

	// Public methods
	
	public void SetSelectedCallback(Action<Character> callback)
	{
		m_OnSelect = callback;
	}

	public void Setup(listItem_Avatar target, Character character)
	{
		m_TargetTransform = target.transform;
		m_Character = character;
		m_CharacterPortrait.InitializeStaticCharacter(m_Character);
		m_RectTransform.position = m_TargetTransform.position;
		ZoopAnimation.StartZoop(gameObject, true, null);
	}

	// Private methods
	
	void OnSelectButtonClicked()
	{
		if (m_OnSelect != null)
		{
			m_OnSelect(m_Character);
		}
	}
}
