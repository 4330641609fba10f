using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DB
{
  // The quick loot panel: the map menu it belongs to, the rewards list with its hero piece and item
  // templates and gradients, the start button with the loot token and stamina costs, the out of
  // tokens tooltip, and the reward popup with its chest, effect and tap-to-close.
  public partial class SubMenu_QuickLoot
  {
    public menu_Map m_MenuMap;
    public GameObject m_HeroPiecePanel;
    public GameObject m_GenericItemPanel;
    public Transform m_ScrollingPanelParent;
    public GameObject m_GradientLeft;
    public GameObject m_GradientRight;
    public Text m_TimeScrollCost;
    public Button m_ButtonStart;
    public GameObject OutOfLootTokensTooltip;
    public GameObject m_QuickLootPopUp;
    public GameObject m_RewardsBG;
    public GameObject m_TapToClose;
    public Transform m_ItemRewardArea;
    public GameObject m_OpenedFX;

    private List<GameObject> m_HeroPieces = new List<GameObject>();
    private List<RectTransform> m_HeroPieceRewardsItems = new List<RectTransform>();
    private int m_QuickCost;
    private int m_StamCost;
    private bool quickLootPressed;
    private bool m_Opened;
    private bool m_close;
    private GameObject mChestInstance;
  }
}
