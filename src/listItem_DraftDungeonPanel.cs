using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class listItem_DraftDungeonPanel : MonoBehaviour
{
    /// <summary>
    /// Both arrays are expected to hold one entry per battle on the floor.
    /// </summary>
    public Text[] m_BattleNumbers = new Text[DraftDungeonManager.MAX_BATTLES_PER_FLOOR];
    public Text m_FloorTitle;

    public RectTransform m_FirstFloorTitleAnchor;
    public RectTransform m_PlayerStartAnchor;
    public RectTransform m_PlayerEndAnchor;
    public RectTransform[] m_PlayerPanelAnchors = new RectTransform[DraftDungeonManager.MAX_BATTLES_PER_FLOOR];

    public Image m_ProgressBarTop;
    public Image m_ProgressBarCore;
    public Image m_ProgressBarBot;

    public SpriteSwapper m_RewardIcon;  // set to the sprite you want to display
    public Image m_ClaimedIcon;

    public toolTip_DDFloorRewards m_RewardsToolTip;
    public toolTip_DDFloorEnemies m_EnemiesToolTip;

    public GameObject m_BottomBackground;

    GSDraftDungeonFloor m_Floor;
    ServerObjects.ServerObj_Response m_RewardsResponse;
    int m_FloorIndex = 0;

    public void Initialize(GSDraftDungeonFloor floor, int floorIndex)
    {
        var dungeonManager = DraftDungeonManager.Instance;

        m_Floor = floor;
        m_FloorIndex = floorIndex;

        LocUtil.LocalizeAndAssignText(m_FloorTitle, floor.floorName);
        if (floorIndex == 0)
        {
            m_FloorTitle.transform.parent.position = m_FirstFloorTitleAnchor.position;
        }

        for (int i = 0; i < m_BattleNumbers.Length; ++i)
        {
            // Battle numbers run on across floors: with 5 battles per floor, floor index 1 shows 6
            // to 10.
            m_BattleNumbers[i].text = ((floorIndex * DraftDungeonManager.MAX_BATTLES_PER_FLOOR) + i + 1).ToString();
        }

        // progress bar - currently there are 3 child images used for this bar. 
        // since the parent of this script is just for a single floor and not the entire progress bar,
        // there's some clipping taking place that makes it appear as a single bar.
        int currentFloorIndex = dungeonManager.GetFloorIndex();
        int batteleIndex = dungeonManager.GetBattleIndex();

        // determine if this is the first floor in the map or not
        bool isFirstFloor = (floorIndex == 0);

        // If this is the top-most floor (first floor), enable the top image and enable top fill. Otherwise, disable top bit.
        m_ProgressBarTop.transform.parent.gameObject.SetActive(isFirstFloor);
        m_ProgressBarTop.gameObject.SetActive(isFirstFloor);

        // determine if another floor follows this one in the map
        bool isLastFloor = floorIndex < (dungeonManager.GetFloors().Count - 1);

        // If another floor follows, enable the bottom image. Otherwise, show the bottom background instead.
        m_ProgressBarBot.transform.parent.gameObject.SetActive(isLastFloor);
        m_BottomBackground.SetActive(!isLastFloor);
        
        // if this floor is a previous floor (i.e. lower on the map)
        if (floorIndex < currentFloorIndex)
        {
            // enable the bot bit once progress has moved past the start of the next floor.
            m_ProgressBarBot.gameObject.SetActive(currentFloorIndex > (m_FloorIndex + 1) || batteleIndex > 0);

            // set the fill amount so the core is shown as full for visited floors
            m_ProgressBarCore.fillAmount = 1.0f;
        }
        else if (floorIndex == currentFloorIndex)
        {
            // Current floor being worked on; can only fill partially, and based on the current battle.
            m_ProgressBarCore.fillAmount = (float)batteleIndex / DraftDungeonManager.MAX_BATTLES_PER_FLOOR;
            m_ProgressBarBot.gameObject.SetActive(false);       // disable bot bit if this is NOT a previously visited floor
        }
        else
        {
            // hasn't visited it, show core as empty and bot bit off as we're at before the player so that link hasn't happened yet
            m_ProgressBarCore.fillAmount = 0.0f;
            m_ProgressBarBot.gameObject.SetActive(false);       // disable bot bit if this is NOT a previously visited floor
        }

        // Reward Icon
        if(floorIndex < dungeonManager.GetBestFloorIndex())
        {
            m_RewardIcon.gameObject.SetActive(false);
            m_ClaimedIcon.gameObject.SetActive(true);
        }
        else
        {
            m_RewardIcon.SetSprite(DB.PvpDB.GetSmallLeagueChest(dungeonManager.GetPvPTier()));
            m_RewardIcon.gameObject.SetActive(true);
            m_ClaimedIcon.gameObject.SetActive(false);
        }
    }

    public void ButtonReward()
    {
        RewardTooltip.Get().OpenTooltip(DraftDungeonManager.Instance.GetFloorItems(m_FloorIndex, true), null, "TXT_UI_QuickLoot_PossibleRewards");
    }

    public void ButtonEnemies()
    {
        m_EnemiesToolTip.Initialize(m_FloorIndex, m_Floor);
    }
}
