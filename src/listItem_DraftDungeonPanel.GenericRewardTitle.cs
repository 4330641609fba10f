using UnityEngine;
using ServerObjects;
using UnityEngine.UI;
using I2.Loc;

public partial class listItem_DraftDungeonPanel : MonoBehaviour
{
    public void Initialize(GSDraftDungeonFloor floor, int floorIndex)
    {
        var dungeonManager = Singleton<DraftDungeonManager>.Instance;

        // store floor data
        m_Floor = floor;
        m_FloorIndex = floorIndex;

        // title
        LocUtil.LocalizeAndAssignText(m_FloorTitle, floor.floorName);

        // shift up first floor's text when positioning over the portal anchor
        if (floorIndex == 0)
        {
            m_FloorTitle.transform.parent.position = m_FirstFloorTitleAnchor.position;
        }

        // battle numbers
        for(int i = 0; i < m_BattleNumbers.Length; i++)
        {
            Text battleNumber = m_BattleNumbers[i];
            // Numbers run on across floors; with 3 battles per floor, floor index 1 shows 4, 5, 6.
            int battleNum = floorIndex * DraftDungeonManager.MAX_BATTLES_PER_FLOOR + i + 1;
            battleNumber.text = battleNum.ToString();
        }

        // progress bar
        int currentFloor = dungeonManager.GetFloorIndex();
        int currentBattle = dungeonManager.GetBattleIndex();

        // progress bar top (only on first panel)
        bool isFirstPanel = floorIndex == 0;
        m_ProgressBarTop.transform.parent.gameObject.SetActive(isFirstPanel);
        m_ProgressBarTop.gameObject.SetActive(isFirstPanel);

        // progress bar bottom
        bool isLastPanel = floorIndex < dungeonManager.GetFloors().Count - 1;
        m_ProgressBarBot.transform.parent.gameObject.SetActive(isLastPanel);
        m_BottomBackground.SetActive(!isLastPanel); // dark background with small gradient

        // set progress bar amount, and visibility of the down arrow.
        if (floorIndex < currentFloor)
        {
            // progress underline (on last floor or a tier before current, mid floors handled above)
            m_ProgressBarBot.gameObject.SetActive(currentFloor > m_FloorIndex + 1 || currentBattle > 0);

            // progress bar core glow to full
            m_ProgressBarCore.fillAmount = 1;
        }
        else if(floorIndex == currentFloor)
        {
            // progress bar core glow to current level
            m_ProgressBarCore.fillAmount = (float)currentBattle / DraftDungeonManager.MAX_BATTLES_PER_FLOOR;

            m_ProgressBarBot.gameObject.SetActive(false); // hide down arrow
        }
        else
        {
            // hide progress bar core glow from left
            m_ProgressBarCore.fillAmount = 0;

            m_ProgressBarBot.gameObject.SetActive(false); // hide down arrow
        }

        // reward icon / claimed icon
        if(floorIndex < dungeonManager.GetBestFloorIndex())
        {
            // claimed already
            m_RewardIcon.gameObject.SetActive(false);
            m_ClaimedIcon.gameObject.SetActive(true);
        }
        else
        {
            // show reward icon
            m_RewardIcon.SetSprite(DB.PvpDB.GetSmallLeagueChest(dungeonManager.GetPvPTier()));
            m_RewardIcon.gameObject.SetActive(true);
            m_ClaimedIcon.gameObject.SetActive(false);
        }
    }

    public void ButtonReward()
    {
        // reward tooltip
        RewardTooltip.Get().OpenTooltip(Singleton<DraftDungeonManager>.Instance.GetFloorItems(m_FloorIndex, true));
    }

    public void ButtonEnemies()
    {
        // enemies tooltip
        m_EnemiesToolTip.Initialize(m_FloorIndex, m_Floor);
    }
}
