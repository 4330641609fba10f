/*
 * A list item for an invasion event note. Instantiate loads the listItem_NoteItem prefab from the
 * bundle, and SetUp stores the note and event and shows the event's note icon. Click hands both to
 * BattleUIManager to open the note.
 */
using System;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class listItem_NoteItem : listItem_GenericItem
{
    private InvasionEvent m_InvasionEvent;
    private GSInvasionEventNotes m_Note;

    public new static listItem_NoteItem Instantiate(GSInvasionEventNotes note, InvasionEvent invasionEvent)
    {
        GameObject nGo = UnityEngine.Object.Instantiate(DMBundleUtil.LoadAsset<GameObject>("listItem_NoteItem"));
        listItem_NoteItem lit = nGo.GetComponent<listItem_NoteItem>();
        lit.SetUp(note, invasionEvent);
        return lit;
    }

    public void SetUp(GSInvasionEventNotes note, InvasionEvent invasionEvent)
    {
        m_InvasionEvent = invasionEvent;
        m_Note = note;
        m_Img.SetSprite(invasionEvent.noteIcon);
    }

    public void Click()
    {
        BattleUIManager.Instance().OpenNote(m_Note, m_InvasionEvent);
    }
}
