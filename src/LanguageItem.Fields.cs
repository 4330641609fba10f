using UnityEngine.UI;

// The language's index in the language list, its highlight and name, and the item now selected.
public partial class LanguageItem
{
	public static LanguageItem currentLanguageSelected;

	public int ID;
	public Image highlight;
	public Text languageText;
}
