/*
 * Builds a scrollable list of mission panels for one map location and difficulty, picks a default
 * selection and animates the list into view. SetUp destroys old panels through Clear, creates a
 * boss or normal panel for each mission, sums their heights into the content size and chooses a
 * scroll target. Update then either slides the content from above the list down to that target or,
 * after AnimatedClear, fades the tint and calls Clear at the end. SelectMission swaps panel
 * highlight images and reports the index through the callback given to SetUp.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using DB;

public partial class MapMissionPicker : MonoBehaviour
{
	/// <summary>
	/// Key for the last selected mission index; SetUp reads it as a default selection when
	/// returning to this location.
	/// </summary>
	public static readonly string LAST_SELECTED_MISSION_PREFKEY = "LastSelectedMissionIndex";
	/// <summary>
	/// Seconds per panel, so the unfold takes panel count times this, e.g. 8 panels give 0.6 s.
	/// </summary>
	private static readonly float ANIMATION_DURATION = 0.075f;
	/// <summary>
	/// Length in seconds of the tint fade started by AnimatedClear.
	/// </summary>
	private static readonly float FADE_DURATION = 0.3f;

	/// <summary>
	/// True from Clear until SetUp finishes, since SetUp calls Clear first and sets this false near
	/// its end.
	/// </summary>
	public bool IsClear()
	{
		return m_IsClear;
	}

	public bool IsAnimating()
	{
		return m_Animating;
	}

	public void SetUp(menu_Map.MapLocation location, int difficulty, Action<int> missionSelectAction)
    {
		m_LocationName.text = location.m_LocationName;
        m_MissionSelectAction = missionSelectAction;
        m_SelectedMission = null;

        // Destroys the panels of any earlier SetUp before the array is rebuilt below.
        Clear();

        // Heights come from the prefabs and are reused for the content size and by
        // CalculateVerticalPostion.
        m_MissionPanelHeight = m_MissionPanelPrefab.GetComponent<RectTransform>().rect.height;
        m_MissionPanelBossHeight = m_MissionPanelBossPrefab.GetComponent<RectTransform>().rect.height;
        m_ViewportHeight = m_ScrollRect.viewport.GetComponent<RectTransform>().rect.height;
        m_ContentHeight = 0.0f;

        int clearedMissionCount = 0;
        MapMissionPanel hotDropMission = null;
        MapMissionPanel recentMission = null;
        m_MissionPanels = new MapMissionPanel[location.m_Difficulties[difficulty].m_Missions.Length];

        for (int i = 0; i < location.m_Difficulties[difficulty].m_Missions.Length; i++)
        {
            menu_Map.MapLocation.Mission mission = location.m_Difficulties[difficulty].m_Missions[i];

            int battleId = mission.m_BattleID;
            List<GSBattleEnemy> battleEnemies = GSBattleEnemy.ByBattleID(battleId);
            // A mission gets the boss panel when any enemy of its battle has isBoss 1; a null list
            // gives a normal panel.
            if (battleEnemies != null && battleEnemies.Any<GSBattleEnemy>((GSBattleEnemy x) => x.isBoss == 1))
            {
                m_MissionPanels[i] = Instantiate<MapMissionPanelBoss>(m_MissionPanelBossPrefab);
                m_ContentHeight += m_MissionPanelBossHeight;
            }
            else
            {
                m_MissionPanels[i] = Instantiate<MapMissionPanel>(m_MissionPanelPrefab);
                m_ContentHeight += m_MissionPanelHeight;
            }

	        // Panel clicks go to SelectMission without scrolling.
	        m_MissionPanels[i].SetUp(this, mission, i, (missionIndex) => { SelectMission(missionIndex); });
            // Passing false keeps the prefab's local layout instead of its world position.
            m_MissionPanels[i].transform.SetParent(m_ScrollRect.content, false);
            
            if (BattleDB.BattleIsBeaten(location.m_Difficulties[difficulty].m_Missions[i].m_BattleID))
            {
                clearedMissionCount = i + 1;
            }

            BattleDB.BattleDBItem item = !BattleDB.s_Battles.ContainsKey(battleId) ? null : BattleDB.s_Battles[battleId];
            // If several battles match the stored win key, the last one in list order becomes the
            // hot drop target.
            if (item != null && item.needKey == PlayerPrefs.GetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, -1))
            {
                hotDropMission = m_MissionPanels[i];
            }
            // Ends as the last panel whose button is interactable.
            if (m_MissionPanels[i].m_SelectButton.interactable)
            {
                recentMission = m_MissionPanels[i];
            }
        }

        m_ScrollRect.content.sizeDelta = new Vector2(m_ScrollRect.content.sizeDelta.x, m_ContentHeight);

        // A hot drop target only sets the scroll target; no SelectMission call runs, so the
        // selection stays null from the start of SetUp.
        if (hotDropMission != null)
        {
            m_ToVerticalPosition = this.CalculateVerticalPostion(hotDropMission.GetIndex(), m_ContentHeight, m_ViewportHeight, m_MissionPanelHeight, m_MissionPanelBossHeight);
        }
        else if (recentMission != null)
        {
            int targetMissionIndex = recentMission.GetIndex();
            // Falls back to the last interactable panel when no index is stored.
            int missionIndex = BlitzPlayerPrefs.GetInt(LAST_SELECTED_MISSION_PREFKEY, recentMission.GetIndex());

            // レイドバトルから戻る時にボスをデフォルト選択させないようにする。
            if (0 <= missionIndex &&
                missionIndex < location.m_Difficulties[difficulty].m_Missions.Length - 1 &&
                BlitzPlayerPrefs.GetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, -1) == location.m_Index)
            {
                // The stored index is used only below the last mission and only when the stored
                // location is this one, e.g. with 5 missions a stored 4 is ignored.
                targetMissionIndex = missionIndex;
                // Resetting the location key means the stored index applies once per return.
                BlitzPlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, -1);
            }

            SelectMission(targetMissionIndex);
            m_ToVerticalPosition = this.CalculateVerticalPostion(targetMissionIndex, m_ContentHeight, m_ViewportHeight, m_MissionPanelHeight, m_MissionPanelBossHeight);
        }
        else
        {
            // Still calls the callback, with -1, and clears every highlight.
            SelectMission(-1);
            m_ToVerticalPosition = 0.0f;
        }

        // Lets the content sit outside its bounds while it unfolds; Update restores Clamped when
        // the animation ends.
        m_ScrollRect.movementType = ScrollRect.MovementType.Unrestricted;
        m_Animating = true;
        m_AnimatedClear = false;
        m_IsClear = false;
        m_AnimationTimer = 0.0f;
        m_AnimationDuration = m_MissionPanels.Length * ANIMATION_DURATION;
        // Starts one normal panel height past the content, e.g. content 600 and panel 100 start at
        // 700.
        m_FromVerticalPosition = m_ContentHeight + m_MissionPanelHeight;

        m_ScrollRect.content.anchoredPosition = new Vector2(m_ScrollRect.content.anchoredPosition.x, m_FromVerticalPosition);
        m_Tint.SetAlpha(1.0f);

        m_RewardsResetPanel.SetActive(false); 

        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_area_listunfold");
    }

    /// <summary>
    /// Repeat calls are ignored; Update fades the tint and runs Clear after FADE_DURATION.
    /// </summary>
    public void AnimatedClear()
    {
        if (m_AnimatedClear)
        {
            return;
        }

        m_Animating = true;
        m_AnimatedClear = true;
        m_AnimationTimer = 0.0f;
        m_AnimationDuration = FADE_DURATION;
    }

    public void Clear()
    {
        foreach (MapMissionPanel mapMissionPanel in m_MissionPanels)
        {
            if (mapMissionPanel != null)
            {
                Destroy(mapMissionPanel.gameObject);
            }
        }
        m_MissionPanels = new MapMissionPanel[0];
        m_IsClear = true;
    }

	public void SelectMission(int index)
	{
		SelectMission(index, false);
	}

	public void SelectMission(int index, bool scrollToIndex)
    {
        // An out-of-range index leaves nothing selected but is still passed to the callback.
        m_SelectedMission = (index < 0 || index >= m_MissionPanels.Length) ? null : m_MissionPanels[index];

        // Without a callback the highlight images are not updated either.
        if (m_MissionSelectAction == null)
        {
            return;
        }

        m_MissionSelectAction(index);

        for (int i = 0; i < m_MissionPanels.Length; i++)
        {
            // Only panels whose shown state differs are changed, so the already selected panel
            // does not replay its zoop, whose curve overshoots to 1.2 at 70% and settles at 1.
            if ((i == index) != m_MissionPanels[i].m_SelectedImage.gameObject.activeSelf)
            {
                if (i == index)
                {
                    m_MissionPanels[i].m_SelectedImage.ZoopEvent(true, ZoopAnimation.ZOOP_DURATION, 1.2f, new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(0.7f, 1.2f), new Keyframe(1.0f, 1.0f)), false);
                }
                else
                {
                    m_MissionPanels[i].m_SelectedImage.gameObject.SetActive(false);
                }

                m_MissionPanels[i].m_UnSelectedImage.gameObject.SetActive((i != index));
            }
        }

		if (scrollToIndex)
		{
			// Jumps straight to the target with no animation.
			m_ScrollRect.content.anchoredPosition = new Vector2(m_ScrollRect.content.anchoredPosition.x, CalculateVerticalPostion(index, m_ContentHeight, m_ViewportHeight, m_MissionPanelHeight, m_MissionPanelBossHeight));
		}
    }

	/// <summary>
	/// Expects a selected mission whenever some panel is unlocked, because its index is read to
	/// keep that panel from being greyed.
	/// </summary>
	public void LockMissionSelection()
	{
		for (int i = 0; i < m_MissionPanels.Length; i++)
		{
			m_MissionPanels[i].m_SelectButton.interactable = false;

            if (m_MissionPanels[i].IsUnlocked() && i != m_SelectedMission.GetIndex())
            {
                UITintable.SetTint(m_MissionPanels[i].gameObject, Color.grey);
            }
		}

		m_ScrollRect.enabled = false;
	}

	/// <summary>
	/// Refreshes each panel's unlocked state and resets every tint to white.
	/// </summary>
	public void UnlockMissionSelection()
	{
        for (int i = 0; i < m_MissionPanels.Length; i++)
        {
            m_MissionPanels[i].UpdateUnlockedState();
            UITintable.SetTint(m_MissionPanels[i].gameObject, Color.white);
        }

        m_ScrollRect.enabled = true;
    }

	/// <summary>
	/// Sums the heights of panels 0 to missionIndex and subtracts the viewport height, so that
	/// panel's bottom lines up with the viewport bottom; e.g. panels 100, 100, boss 150, 100 with
	/// viewport 300 and index 3 give 450 - 300 = 150. Content that fits, or index -1, gives 0.
	/// </summary>
	private float CalculateVerticalPostion(int missionIndex, float contentHeight, float viewportHeight, float missionPanelHeight, float missionPanelBossHeight)
	{
        float canvasScale = Core.Util.GetCanvasScale(m_ScrollRect.content);
		if (contentHeight > viewportHeight)
		{
            float belowMissionHeight = 0.0f;
            for (int i = 0; i <= missionIndex; ++i)
            {
                belowMissionHeight += (m_MissionPanels[i] is MapMissionPanelBoss) ? missionPanelBossHeight : missionPanelHeight;
            }
			return Mathf.Max(belowMissionHeight - viewportHeight, 0.0f);
		}
		return 0.0f;
    }

    void Update()
    {
        // Shows the daily reset countdown each frame while the selected mission has time left.
        if (m_SelectedMission != null && m_SelectedMission.m_DailyPieceResetTime > 0.0f)
        {
            m_RewardsResetPanel.SetActive(true);
            m_RewardsResetText.text = TimeStringConverter.SecToString(m_SelectedMission.m_DailyPieceResetTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters); 
        }
        else
        {
            m_RewardsResetPanel.SetActive(false);
        }

        if (m_Animating)
        {
            m_AnimationTimer += Time.deltaTime;

            if (m_AnimatedClear)
            {
                // Alpha falls from 1 to 0 across the fade.
                m_Tint.SetAlpha(1.0f - Mathf.Clamp01(m_AnimationTimer / m_AnimationDuration));
            }
            else
            {
                // Lerp clamps its fraction, so frames past the duration hold the target.
                m_ScrollRect.content.anchoredPosition = new Vector2(m_ScrollRect.content.anchoredPosition.x, Mathf.Lerp(m_FromVerticalPosition, m_ToVerticalPosition, m_AnimationTimer / m_AnimationDuration));
            }

            // Zero panels give a zero duration, so the unfold ends on the first frame.
            if (m_AnimationTimer > m_AnimationDuration)
            {
                m_ScrollRect.movementType = ScrollRect.MovementType.Clamped;
                m_Animating = false;

                if (m_AnimatedClear)
                {
                    Clear();
                }
            }
        }

        // Edge gradients hide when everything fits; otherwise each shows only while there is more
        // content beyond that edge.
        if (m_ScrollRect.viewport.rect.height > m_ScrollRect.content.rect.height)
        {
            m_BottomEdgeGradient.gameObject.SetActive(false);
            m_TopEdgeGradient.gameObject.SetActive(false);
        }
        else
        {
            m_BottomEdgeGradient.gameObject.SetActive(m_ScrollRect.normalizedPosition.y > Util.SUPER_LOW_PRECISION_EPSILON);
            m_TopEdgeGradient.gameObject.SetActive(m_ScrollRect.normalizedPosition.y < 1.0f - Util.SUPER_LOW_PRECISION_EPSILON);
        }
    }
}
