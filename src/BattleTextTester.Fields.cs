using UnityEngine.UI;

// A developer's test of the battle texts: one button per text type, copied from a sample, showing
// its text on screen or in the world.
public partial class BattleTextTester
{
	public partial class TextTypeTester
	{
		public string m_TextType;
		public string m_Text;
		public bool m_ScreenScrolling;
	}

	public TextTypeTester[] m_Testers = new TextTypeTester[0];
	public Button m_SampleButton;
}
