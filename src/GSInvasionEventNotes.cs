/*
 * Gathers all rows sharing a note ID, ordered by ascending sortOrder, so one note can span several
 * localized entries.
 */
using System.Collections.Generic;

[System.Serializable]
public class GSInvasionEventNotes : GSStaticData<GSInvasionEventNotes>
{
	public string note_id;
	public string note_loc;
	public int sortOrder;

	public static List<GSInvasionEventNotes> ByNoteId(string noteID)
	{
		List<GSInvasionEventNotes> notes = new List<GSInvasionEventNotes>();
		if (data != null)
		{
			foreach (GSInvasionEventNotes note in data.Values)
			{
				if (note.note_id == noteID)
				{
					notes.Add(note);
				}
			}
		}

		notes.Sort((x, y) => x.sortOrder.CompareTo(y.sortOrder));
		return notes;
	}
}
