using UnityEngine;
using DB;
using UnityEngine.UI;

// StoryPopup's fields (the methods are in StoryPopup.cs).
public partial class StoryPopup
{
	// One speaker layout (by StoryDB.BattleStoryEntry.PopupOrientation): its panel, avatar, name and text.
	public partial class Orientation
	{
		public GameObject m_RootGameObject;
		public SpriteSwapper m_Avatar;
		public Text m_SpeakerNameText;
		public Text m_MessageText;
	}

	// Indexed by the entry's popup orientation.
	[SerializeField]
	private Orientation[] m_Orientations = new Orientation[0];
	[SerializeField]
	private SpriteSwapper m_FloatingImage;
	[SerializeField]
	private SpriteSwapper m_Background;
	// The black behind the background, faded out at the end of a story with a background.
	[SerializeField]
	private Image m_FullBackground;
	[SerializeField]
	private GameObject m_DarkBackground;
	// The highlight put under the object that an entry points at.
	[SerializeField]
	private RectTransform m_FocusObject;
	// Covers the screen: a tap goes on to the next entry.
	[SerializeField]
	private Button m_ContinueScreenwideButton;

	private StoryDB.BattleStory m_ActiveStory;
	private int m_CurrentStoryIndex = -1;
	private bool m_HideBattleUI;
	private bool m_IsFading;
	private UnityEngine.Events.UnityAction m_CompleteAction;
}
