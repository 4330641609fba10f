/*
 * Opens a zooming panel that shows a localized invasion note over the event's note background.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class NotePanel : MonoBehaviour {

    public void OpenNote(GSInvasionEventNotes note, InvasionEvent invasionEvent)
    {
        ZoopAnimation.StartZoop(gameObject, true, null);
        m_Text.text = LocUtil.Localize(note.note_loc);
        m_SpriteSwapper.SetSprite(invasionEvent.noteBackground, false);

    }
	
}
