using UnityEngine;
using UnityEngine.UI;

// A hero in a unit list: icon, rank icons and progress, friend and selection marks, and the hero it shows.
public partial class listItem_Unit
{
	public SpriteSwapper m_icon;
	public GameObject m_iconFriend;
	public Image[] m_RankIconImages;
	public Color m_MaxRankColor;
	public ProgressBarBehaviour m_RankProgressBar;
	public Material[] m_GreyscaleMats;
	public Text m_UnitInfoText;
	public GameObject m_SelectedImage;
	public GameObject m_FXborder;

	private Color m_ActualRankColor;
	private Character m_UnitInfo;
	private int m_Index;
}
