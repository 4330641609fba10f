using UnityEngine.UI;

// The language picker's item: its label, and the item picked last (one for all language items).
public partial class GuildLanguageItem
{
	public static GuildLanguageItem currentLanguageSelected;

	public Text languageText;
}
