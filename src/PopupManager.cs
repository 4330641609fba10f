/*
 * Creates one popup canvas from a Resources prefab on first request and routes popup requests to
 * the three popup components it holds: a generic okay/yes-no dialog, a story sequence popup and a
 * data-driven confirmation popup. Instance() instantiates the prefab when no singleton exists and
 * relies on the new object's Awake to register itself. Every generic-dialog method reconfigures
 * and reopens the same m_GenericPopup and returns it, so a new request takes over that dialog.
 * Story requests close the running story first, which fires its pending completion callback.
 */
using System;
using DB;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public partial class PopupManager : MonoBehaviour {
	#region Static Methods
	/// <summary>
	/// Runs before any static member is used, so Instance() always has a prefab path to load.
	/// </summary>
	static PopupManager() {
		CANVAS_RESOURCES_PATH = "UI/PopupCanvas";
	}

	public static PopupManager Instance() {
		if ( s_Singleton == null ) {
			GameObject prefab = (GameObject)Resources.Load( PopupManager.CANVAS_RESOURCES_PATH );
			if ( prefab == null ) {
				Debug.LogError( "PopupManager.Get: Popup canvas prefab does not exist at path " + PopupManager.CANVAS_RESOURCES_PATH + "." );
				return null;
			}
			// Unity runs Awake on active objects during Instantiate, so s_Singleton is normally
			// set by the time the next line returns it; the instantiated object itself is not kept
			// here.
			GameObject.Instantiate( prefab );
		}

		return s_Singleton;
	}
	#endregion


	#region Public Methods
	/// <summary>
	/// Only the generic and story popups are checked; the confirmation popup is not counted.
	/// </summary>
	public bool IsPopupActive() {
		return m_GenericPopup.gameObject.activeSelf || m_StoryPopup.gameObject.activeSelf;
	}

	// Okay
	public GenericPopup NewOkayPopup( string title, string message ) {
		m_GenericPopup.Setup( title, message );
		m_GenericPopup.Open();

		return m_GenericPopup;
	}

	public GenericPopup NewOkayPopup( string title, string message, UnityAction okayButtonCall ) {
		m_GenericPopup.Setup( title, message );
		m_GenericPopup.Open( okayButtonCall );

		return m_GenericPopup;
	}

	public GenericPopup NewOkayPopup( string title, string message, string okayButtonTitle, UnityAction okayButtonCall, Color okayButtonColor ) {
		m_GenericPopup.Setup( title, message, okayButtonTitle, okayButtonColor );
		m_GenericPopup.Open( okayButtonCall );

		return m_GenericPopup;
	}

	// Yes/No
	public GenericPopup NewYesNoPopup( string title, string message, UnityAction<bool> boolButtonCall ) {
		m_GenericPopup.Setup( title, message );
		m_GenericPopup.Open( boolButtonCall );

		return m_GenericPopup;
	}

	public GenericPopup NewYesNoPopup( string title, string message, UnityAction yesButtonCall, UnityAction noButtonCall ) {
		m_GenericPopup.Setup( title, message );
		m_GenericPopup.Open( yesButtonCall, noButtonCall );

		return m_GenericPopup;
	}

	public GenericPopup NewConfirmationPopup( string title, string message, string yesButtonTitle, string noButtonTitle, UnityAction yesButtonCall, UnityAction noButtonCall, Color yesColor, Color noColor ) {
		m_GenericPopup.Setup( title, message, yesButtonTitle, noButtonTitle, yesColor, noColor );
		m_GenericPopup.Open( yesButtonCall, noButtonCall );

		return m_GenericPopup;
	}

	// Story
	public void NewStoryPopup( StoryDB.BattleStory story, bool closeManually = false, bool hideBattleUI = true ) {
		// Closing first invokes any completion callback still stored from the previous story.
		m_StoryPopup.Close();
		m_StoryPopup.Setup( story, closeManually, hideBattleUI );
	}

	public void NewStoryPopup( StoryDB.BattleStory story, UnityAction completeCall, bool hideBattleUI = true ) {
		m_StoryPopup.Close();
		// A story with no entries never opens; completeCall is invoked at once so the caller is
		// not left waiting.
		if( story.storyEntry.Length > 0 ) m_StoryPopup.Setup( story, false, hideBattleUI, completeCall );		// story message are more than 0
		else {
			Debug.LogError( string.Format( "PopupManager.NewStoryPopup: Story with ID {0} has no story entries.", story.ID ) );
			completeCall();
		}
	}

	public void CloseStoryPopup() {
		m_StoryPopup.Close();
	}

	// Confirmations
	public void NewConfirmationPopup( string popupDataID, System.Action onConfirm, System.Action onCancel, params object[] descriptionArgs ) {
		// Looks the data up by ID and forwards to the overload below.
		NewConfirmationPopup( GSStaticData<GSConfirmationPopupData>.ByID( popupDataID ), onConfirm, onCancel, descriptionArgs );
	}

	public void NewConfirmationPopup( GSConfirmationPopupData data, System.Action onConfirm, System.Action onCancel, params object[] descriptionArgs ) {
		m_ConfirmationPopup.Setup( data, onConfirm, onCancel, descriptionArgs );
	}
	#endregion


	#region Unity Methods
	/// <summary>
	/// The first instance to wake becomes the singleton; later instances do not replace it.
	/// </summary>
	void Awake() {
		if ( s_Singleton == null ) {
			s_Singleton = this;
		}

		Canvas canvas = GetComponentInParent<Canvas>();
		if ( canvas != null ) {
			// Keeping the parent canvas across scene loads keeps the popups and the singleton
			// alive between scenes.
			DontDestroyOnLoad( canvas.gameObject );
		}
	}

	void OnDestroy() {
		s_Singleton = null;
	}
	#endregion
}
