using UnityEngine;
using UnityEngine.UI;

// The intro tutorial's overlay: where its elements sit (safe zone or full screen), the black cover
// and input blocker with the UI types still let through, the focus gradient with its text, the
// general arrow and its text box, the tap and drag hints, the special action dialogs and the
// overlay and skip buttons.
public partial class IntroTutorialOverlay
{
	// Called when the player leaves a special action screen (map or back).
	public delegate void OnSpecialActionComplete();

	public RectTransform m_TutorialElements;
	public RectTransform m_SafeZoneParent;
	public RectTransform m_FullscreenParent;

	public Image blackCover;
	public Image tutorialInputBlocker;
	public GameObject focusGradient;
	public GameObject focusGradientTextContainer;
	public Text txtFocusGradient;

	public RectTransform arrowParent;
	public RectTransform arrowGeneral;
	public RectTransform arrowGeneralTextBox;
	public Text arrowGeneralText;
	public UITutorialLabel labelPrefab;

	public GameObject tapToAttack;
	public ZoopAnimation zoopTapToAttack;
	public ZoopAnimation zoopUseAoe;
	public Text zoopUseAoeTextHead;
	public Text zoopUseAoeTextBody;
	public ZoopAnimation zoopDefeatPotions;
	public GameObject SelectEnemiesArrows;
	public GameObject dragHero_Map;
	public GameObject dragHero_MapFourthSlot;
	public GameObject dragHero_SideQuest;
	public GameObject potion;

	public GameObject specialActionPropertyDialog;
	public GameObject specialActionPropertyDialog_Strong;
	public GameObject specialActionPropertyDialog_Weak;
	public GameObject specialActionPropertyWheel;
	public GameObject specialActionKey;
	public GameObject specialActionKey2;
	public GameObject specialActionDefeatPotions;
	public GameObject specialActionSlot4UnlockAnim;
	public GameObject specialActionMap;
	public GameObject specialActionBack;

	public Button overlayButton;
	public bool overlayButtonPressed;
	public Button skipButton;

	private UITutorialType[] allowedButtons;
}
