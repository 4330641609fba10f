/*
 * Fills a sibling Text component with the database string for textID in the current
 * Settings.language.
 */
using DB;
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
	private void Start()
	{
		this.txt = base.GetComponent<Text>();
		// The lookup happens only once, in Start.
		this.setText();
	}

	private void setText()
	{
		string locText = LocTextDB.getLocText(this.textID, Settings.language);
		if (this.txt != null)
		{
			this.txt.text = locText;
		}
	}

	public string textID = string.Empty;

	private Text txt;
}
