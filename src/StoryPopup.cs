/*
 * Plays a battle story one entry at a time. Setup stores the story, sends its hide key to the
 * server and shows the first entry via Continue, and each tap on the full-screen button calls
 * Continue again. Continue advances the index, plays the entry's voice-over and sets the floating
 * image, background, focus highlight and the one orientation panel that shows the text, avatar and
 * speaker name. Past the last entry it stops the voice-over and closes, after fading out the
 * background if the last entry has one. Close hides and unloads everything, resets the index to -1
 * and fires the completion callback once; m_IsFading blocks advancing during fades.
 */
using UnityEngine;
using UnityEngine.UI;
using DB;

using DG.Tweening;

public partial class StoryPopup : MonoBehaviour {
	[System.Serializable]
	public partial class Orientation {

	}

	#region Public Methods
	public void Setup( StoryDB.BattleStory story, bool closeManually, bool hideBattleUI, UnityEngine.Events.UnityAction completeCall = null ) {
		// Closing an active popup fires the previous callback before the new one is stored below.
		if ( gameObject.activeSelf ) Close();

		m_ActiveStory = story;
		m_HideBattleUI = hideBattleUI;

		// A null argument leaves any already stored callback in place.
		if( completeCall != null ) m_CompleteAction = completeCall;

		if ( m_ActiveStory != null && ServerManager.Instance != null && m_ActiveStory.hideKey > 0) {
			ServerManager.Instance.SendMSG_addKey( m_ActiveStory.hideKey, false );
		}

		// Relies on m_CurrentStoryIndex being -1, as Close leaves it, so the first call shows
		// entry 0.
		Continue();

		// With closeManually the continue button is hidden, so the story only ends through an
		// outside Close.
		m_ContinueScreenwideButton.gameObject.SetActive( !closeManually );			// show manual continue button

		// Activation runs OnEnable, which reads m_HideBattleUI, so that field must be set before
		// this line.
		gameObject.SetActive( true );
	}

	public void Close() {
		gameObject.SetActive( false );

		foreach ( Orientation or in m_Orientations ) {
			or.m_RootGameObject.SetActive( false );
			if ( or.m_Avatar != null ) or.m_Avatar.UnloadSprite();
		}

		m_FloatingImage.gameObject.SetActive( false );
		m_FloatingImage.UnloadSprite();

		m_Background.gameObject.SetActive( false );
		m_Background.UnloadSprite();

		m_ActiveStory = null;
		m_CurrentStoryIndex = -1;

		if ( m_CompleteAction != null ) {
			// The field is cleared before the call, so a callback that reopens or closes the popup
			// does not fire itself again.
			UnityEngine.Events.UnityAction callback = m_CompleteAction;
			m_CompleteAction = null;						// clear
			callback();
		}
	}
	#endregion
	
	
	#region Private Methods
	private void Continue() {
		// wait for fading background, so player cannot skip
		if ( m_IsFading ) return;

		// The index moves first; reaching storyEntry.Length means all entries have been shown.
		++m_CurrentStoryIndex;
		if ( m_CurrentStoryIndex >= m_ActiveStory.storyEntry.Length ) {


			Singleton<AudioManager>.Instance.StopStoryVoiceOver();



			// if it's the final entry and has a background, do a fade and the close
			if ( !string.IsNullOrEmpty( m_ActiveStory.storyEntry[ m_ActiveStory.storyEntry.Length - 1 ].bgID ) ) {
				// Taps are ignored for the 1.9 s background fade and the 0.3 s full-background
				// fade that follows.
				m_IsFading = true;

				m_Background.myImg.DOColor( new Color( 1.0f, 1.0f, 1.0f, 0.0f ), 1.9f ).OnComplete(
					delegate () {
						m_FullBackground.DOColor( new Color( 0.0f, 0.0f, 0.0f, 0.0f ), 0.3f ).OnComplete(
							delegate () {
								// Colors are restored before closing so the next story starts from
								// opaque images.
								m_FullBackground.color = new Color( 0.0f, 0.0f, 0.0f, 1.0f );
								m_Background.myImg.color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
								m_IsFading = false;

								Close();
							}
						);
					}
				);
			} else {	// close immediately
				Close();
			}
		} else {
			Singleton<AudioManager>.Instance.PlayStoryVoiceOver(m_ActiveStory.ID, m_CurrentStoryIndex);

			StoryDB.BattleStoryEntry currentEntry = m_ActiveStory.storyEntry[ m_CurrentStoryIndex ];
			// A non-negative numeric orientation overrides popupOrientation for this entry.
			if ( currentEntry.orientation >= 0 ) currentEntry.popupOrientation = (StoryDB.BattleStoryEntry.PopupOrientation)currentEntry.orientation;

			#region Floating Objects
			SetFloatingImage( currentEntry );
			#endregion

			#region Focus Objects
			SetBackground( currentEntry );
			#endregion

			#region focus script
			if ( !string.IsNullOrEmpty( currentEntry.focusObject ) ) {								
				// These two names skip the focus block entirely, leaving the highlight as it was.
				if ( currentEntry.focusObject != "Button_Summoner" && currentEntry.focusObject != "UI_Keys_Skeleton" ) {
					m_FocusObject.gameObject.SetActive( true );

					if ( GameObject.Find( currentEntry.focusObject ) != null ) {
						GameObject focusObject = GameObject.Find( currentEntry.focusObject );
						m_FocusObject.gameObject.transform.SetParent( focusObject.transform );
						// As first sibling under the found object, the highlight is drawn behind
						// that object's children; if the object is not found, the highlight is
						// still shown and scaled where it was.
						m_FocusObject.gameObject.transform.SetAsFirstSibling();

						m_FocusObject.gameObject.transform.position = Vector3.zero;
						m_FocusObject.anchoredPosition = Vector2.zero;
					}
					m_FocusObject.localScale = new Vector3( currentEntry.focusScale, currentEntry.focusScale, 1.0f );

					// This name always gets a 5x scale, overriding focusScale.
					if( currentEntry.focusObject == "Img_HP" ) m_FocusObject.localScale = new Vector3( 5.0f, 5.0f, 1.0f );

				}
			} else if ( m_FocusObject != null) {
				// With no focus object, the highlight is moved back under the popup and hidden.
				m_FocusObject.gameObject.transform.SetParent( gameObject.transform );
				m_FocusObject.gameObject.SetActive( false );
			}
			#endregion

			#region Orientation Updates
			for ( int x = 0; x < m_Orientations.Length; ++x ) {
				// Only the panel whose index equals the orientation is filled and shown; other
				// active panels are hidden and their avatar sprites unloaded.
				if ( x == (int)currentEntry.popupOrientation ) {
					// Empty text keeps whatever the panel showed before.
					if ( !Core.Str.IsEmpty( currentEntry.txt ) ) {
						LocUtil.LocalizeAndAssignText( m_Orientations[ x ].m_MessageText, currentEntry.txt );	// set text
					}

					// Load Avatar
					StoryAvatarDB.StoryAvatarObj avatarObj = DB.StoryAvatarDB.GetStoryAvatar( currentEntry.avatarID );
					if ( avatarObj != null && m_Orientations[ x ].m_Avatar != null ) {
						m_Orientations[ x ].m_Avatar.UnloadSprite();
						m_Orientations[ x ].m_Avatar.SetSprite( avatarObj.resourceName );

						m_Orientations[ x ].m_Avatar.gameObject.SetActive( true );
						// The avatar offset moves it horizontally only.
						m_Orientations[ x ].m_Avatar.GetComponent<RectTransform>().anchoredPosition = Vector3.right * avatarObj.offset;
					} else if ( m_Orientations[ x ].m_Avatar != null ) {
						m_Orientations[ x ].m_Avatar.gameObject.SetActive( false );
					}

					if ( avatarObj != null && !string.IsNullOrEmpty( avatarObj.localizedDisplayName ) && m_Orientations[ x ].m_SpeakerNameText != null ) {
						m_Orientations[ x ].m_SpeakerNameText.text = avatarObj.localizedDisplayName;
					}

					m_Orientations[ x ].m_RootGameObject.SetActive( true );
				} else if ( m_Orientations[ x ].m_RootGameObject.activeSelf ) {
					// we only want to disable ones that are active to fix macroautocontinue.
					m_Orientations[ x ].m_RootGameObject.SetActive( false );
					if ( m_Orientations[ x ].m_Avatar != null ) m_Orientations[ x ].m_Avatar.UnloadSprite();
				}
			}
			#endregion
		}
	}

	/// <summary>
	/// Always clears the previous floating image first, so an entry without one shows nothing.
	/// </summary>
	private void SetFloatingImage( StoryDB.BattleStoryEntry currentEntry ) {
		m_FloatingImage.gameObject.SetActive( false );
		m_FloatingImage.UnloadSprite();

		if ( string.IsNullOrEmpty( currentEntry.floatingImage ) ) return;
		
		m_FloatingImage.SetSprite( currentEntry.floatingImage );
		m_FloatingImage.gameObject.SetActive( true );		// pos 0,0 (card anchor point is the +Y value in our canvas)

		RectTransform rt = m_FloatingImage.myImg.GetComponent<RectTransform>();	// in this way we can control the position of each Image!
		rt.anchorMin = new Vector2( 0.5f, 0.5f );
		rt.anchorMax = new Vector2( 0.5f, 0.5f );
		rt.pivot = new Vector2( 0.5f, 0.5f );

		// These two sprite names get fixed offsets from the centre; all others sit at the centre.
		if ( m_FloatingImage.myImg.sprite.name == "Story_Img_Key" ) {
			rt.anchoredPosition = new Vector2( 0.0f, 75.0f );
		} else if (m_FloatingImage.myImg.sprite.name == "Story_Img_Cleaver") {
			rt.anchoredPosition = new Vector2( 75.0f, 75.0f );
		} else {
			rt.anchoredPosition = new Vector2( 0.0f, 0.0f );
		}
	}

	private void SetBackground( StoryDB.BattleStoryEntry currentEntry ) {
		// The dark overlay is shown only when darkBGEnabled is exactly 1.
		m_DarkBackground.SetActive( currentEntry.darkBGEnabled == 1 );
		m_FullBackground.gameObject.SetActive( false );

		m_Background.gameObject.SetActive( false );
		m_Background.UnloadSprite();
		if ( string.IsNullOrEmpty( currentEntry.bgID ) ) return;

		m_Background.SetSprite( currentEntry.bgID, false );
		m_FullBackground.gameObject.SetActive( true );		// pos 0,0 (card anchor point is the +Y value in our canvas)
		m_Background.gameObject.SetActive( true );		// pos 0,0 (card anchor point is the +Y value in our canvas)

		// When order is 1 the background fades in from transparent over 3.5 s, and the fade's
		// completion clears m_IsFading.
		if ( currentEntry.order == 1 ) {

			m_Background.myImg.color = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
			m_Background.myImg.DOColor( new Color( 1.0f, 1.0f, 1.0f, 1.0f ), 3.5f ).OnComplete(
				delegate () {
					m_IsFading = false;
				}
			);
			
		}

	}
	#endregion
	

	#region Unity Methods
	private void OnEnable() {
		// Listeners are added on every enable; OnDisable removes them all, so they do not pile up.
		m_ContinueScreenwideButton.onClick.AddListener( () => { Continue(); } );
		m_ContinueScreenwideButton.onClick.AddListener( () => { Singleton<AudioManager>.Instance.PlayButtonSound( AudioManager.ButtonType.CONFIRM_DIALOGUE ); } );

		Canvas canvas = GetComponent<Canvas>();
		if ( canvas != null ) {
			int curSO = canvas.sortingOrder;
			canvas.sortingOrder = 0;
			canvas.sortingOrder = curSO;
		}

		// The battle UI is hidden through its CanvasGroup alpha, and OnDisable sets it back to 1.
		if ( BattleUIManager.Instance() != null && m_HideBattleUI ) BattleUIManager.Instance().GetComponent<CanvasGroup>().alpha = 0.0f;
	}

	private void OnDisable() {
		m_ContinueScreenwideButton.onClick.RemoveAllListeners();

		if ( BattleUIManager.Instance() != null && m_HideBattleUI ) BattleUIManager.Instance().GetComponent<CanvasGroup>().alpha = 1.0f;

		if ( m_FocusObject != null) {
			m_FocusObject.gameObject.SetActive( false );
		}
	}
	#endregion
}
