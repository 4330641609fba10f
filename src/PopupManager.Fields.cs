using UnityEngine;

// PopupManager's fields (the methods are in PopupManager.cs).
public partial class PopupManager
{
	// The popup canvas prefab in Resources; its PopupManager is made on first use.
	public static readonly string CANVAS_RESOURCES_PATH;

	private static PopupManager s_Singleton;

	// The canvas's popups, reused for every popup of their kind.
	[SerializeField]
	private GenericPopup m_GenericPopup;
	[SerializeField]
	private StoryPopup m_StoryPopup;
	[SerializeField]
	private ConfirmationPopup m_ConfirmationPopup;
}
