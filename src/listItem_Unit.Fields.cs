using UnityEngine;
using UnityEngine.UI;

// One hero of a unit list (vault, awakening): the hero and its index in the list, its icon and
// info text, the rank icons and their colours, the rank progress bar, and the selection marks.
public partial class listItem_Unit
{
	private Color m_ActualRankColor;

	public int m_Index;
	public Character m_UnitInfo;
	public SpriteSwapper m_icon;
	public Image m_iconFriend;
	public Text m_UnitInfoText;
	public Image[] m_RankIconImages = new Image[0];
	public Color m_MaxRankColor = Color.white;
	public ProgressBarBehaviour m_RankProgressBar;
	public Material[] m_GreyscaleMats = new Material[0];
	public GameObject m_SelectedImage;
	public GameObject m_FXborder;
}
