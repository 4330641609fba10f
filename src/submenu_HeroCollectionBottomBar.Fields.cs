using System;
using System.Collections.Generic;
using UnityEngine;

// The bottom bar of the hero collection: the previews of the hero's equipped pets, their positions
// when spread out, and the animator that opens them.
public partial class submenu_HeroCollectionBottomBar
{
	private menu_HeroCollections m_HeroMenu;
	private Character m_Character;
	private HashSet<int> m_EquippedPetIDs;
	private Dictionary<submenu_PetPreview, int> m_PositionIndices;
	private Vector2[] m_AnchoredPositions;
	private submenu_PetPreview m_SelectedPreview;
	private bool m_SecondaryPreviewsVisible;
	private bool m_IsFirstSetup = true;
	private Action m_OnPetPreviewsOpenCallback;

	public float m_SecondaryPreviewsScale = 1f;
	public float m_PreviewTweenDuration = 0.5f;
	public submenu_PetPreview[] m_PetPreviews = new submenu_PetPreview[0];
	public Animator m_OpenPreviewsAnimator;
}
