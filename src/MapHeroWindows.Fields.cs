using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The fields of MapHeroWindows that its own code and its callers use: the serialized references that the
// scene or prefab fills, and the state the class keeps between calls.
public partial class MapHeroWindows
{
	public MapHeroWindows.MapHeroWindow[] m_Windows;

	// The lock shown over the fourth hero window until the "fourth slot" feature unlocks, and the
	// text that names the unlock level.
	public GameObject m_FourthWindowLockIcon;

	public Text m_FourthWindowLockText;

	// One of the hero windows of the team picker: the camera that shows the chosen hero, the
	// hero's info, rank and pet, and the dice flip state of a dice event.
	[Serializable]
	public class MapHeroWindow
	{
		public Camera m_Camera;

		public Transform m_HeroAnchor;

		public Image m_Background;

		public ZoopAnimation m_LoadingSpinner;

		public Core.UI.ButtonBehaviour m_ClearButton;

		public GameObject m_EmptyIcon;

		public GameObject m_InfoWindow;

		public RankStars m_Rank;

		public Text m_PowerText;

		public GameObject m_PetContainer;

		public SpriteSwapper m_PetImage;

		public GameObject m_EventBanner;

		public Text m_EventBannerText;

		[NonSerialized]
		public bool m_RollingDie;

		[NonSerialized]
		public float m_FlipTimer;

		[NonSerialized]
		public int m_FlipIndex;

		public void SetEventBanner(bool visible, string text)
		{
			if (m_EventBanner != null)
				m_EventBanner.SetActive(visible);
			if (m_EventBannerText != null)
				m_EventBannerText.text = text;
		}
	}
}
