/*
 * Makes and handles one invasion-event note icon. The static factory loads the "listItem_NoteItem"
 * prefab from a bundle, instantiates it and fills it in, and a click hands the stored note and
 * event to the battle UI.
 */
using UnityEngine;

public partial class listItem_NoteItem : listItem_GenericItem
{
	public static listItem_NoteItem Instantiate( GSInvasionEventNotes note, InvasionEvent invasionEvent )
	{
		GameObject noteObject = Instantiate(DMBundleUtil.LoadAsset<GameObject>("listItem_NoteItem"));
		listItem_NoteItem noteItem = noteObject.GetComponent<listItem_NoteItem>();
		noteItem.SetUp(note, invasionEvent);
		return noteItem;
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
