using UnityEngine.UI;

// The note's text and its background.
public partial class NotePanel
{
	public Text m_Text;
	public SpriteSwapper m_SpriteSwapper;
}
