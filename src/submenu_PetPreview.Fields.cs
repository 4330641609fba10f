using System;
using UnityEngine;
using UnityEngine.UI;

// The preview of one pet in the hero collection's bottom bar: the pet, its image, rarity, level and
// active glow, the click callback, and the tween that moves and scales the preview.
public partial class submenu_PetPreview
{
	private Pet m_Pet;
	private RectTransform m_RectTransform;
	private Action<submenu_PetPreview> m_OnClickCallback;
	private float? m_TweenValue;
	private float m_TweenIncrement;
	private Vector2 m_TweenFromPosition;
	private Vector2 m_TweenToPosition;
	private Vector3 m_TweenFromScale;
	private Vector3 m_TweenToScale;

	public AnimationCurve m_TweenCurve;
	public Button m_Button;
	public GameObject m_EquippedContainer;
	public GameObject m_NotEquippedContainer;
	public SpriteSwapper m_PetImage;
	public SpriteSwapper m_RarityImage;
	public GameObject m_ActiveGlow;
	public Text m_LevelText;
}
