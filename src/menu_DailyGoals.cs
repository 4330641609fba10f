/*
 * Shows the user's active daily quests in a scroll list, keeps that list in step with the quest
 * data, and lets the player claim rewards or jump to the menu where a goal is worked on. Enabling
 * the menu subscribes to QuestManager's update event and builds the list through Setup. Later
 * updates arrive through QuestsUpdated, which rebuilds the list on the first load and otherwise
 * patches it in place. Update counts down to the daily reset and, once the database time passes
 * nextUpdate, requests a new list whose arrival comes back through the same event.
 * AddItemsToScrollBox lowers nextUpdate, and ScheduleNextUpdate recomputes it after every build.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DB;
using Maestro;
using Core.UI;
using I2.Loc;
using DG.Tweening;
using UnityEngine.Events;
using Vexe.Runtime.Types;

/// <summary>
/// Goals Menu. Show a list of daily goals.
/// </summary>
public class menu_DailyGoals : GameMenu 
{
    /// <summary>
    /// Static, so once any instance has run Setup it stays true for the rest of the session.
    /// </summary>
    public static bool questsViewed = false;

    [SerializeField] private ScrollBox2 scrollBox;
    [SerializeField] private Vector2 listItemSize;
    [SerializeField] private Text newDailyQuestsTimer;
    [SerializeField] private Button closeButton;
    [SerializeField] private GameObject emptyListState;
    [SerializeField] private Button blackBGCloseButton;

    private float lastUpdate;
    /// <summary>
    /// Counted down each frame from the value InitializeNewQuestsTimer sets. It stays Infinity
    /// until Setup runs.
    /// </summary>
    private float secondsUntilNewQuests = Mathf.Infinity;
    /// <summary>
    /// Infinity means no refresh is scheduled. Update compares this value with the database
    /// timestamp.
    /// </summary>
    private float nextUpdate = Mathf.Infinity; // Update the list when the next quest expires
    /// <summary>
    /// Tells QuestsUpdated whether to run a full Setup or an incremental UpdateExistingList. The
    /// first Setup clears it.
    /// </summary>
    private bool isFirstLoad = true;
    /// <summary>
    /// Set while a claim coroutine runs, so a second claim cannot start until the first one
    /// finishes.
    /// </summary>
    private bool isCollecting;
    private GameObject listItemPrefab; // initialize here instead of prefab to save memory

    /// <summary>
    /// SetupForTutorial sets it false when the tutorial quest is shown, and the claim sequence sets
    /// it true again when it ends.
    /// </summary>
    public bool tutorialGoalCollected;//used in tutorial only

    private void Awake()
    {
        closeButton.onClick.AddListener( () => CloseMenu() );
        // The row prefab is loaded once here and reused for every row the scroll box creates.
        listItemPrefab = Resources.Load<GameObject>( ResourcePaths.LISTITEM_DAILYQUEST_RESOURCES_PATH );
    }

    private void OnEnable()
    {
        VillageManager.Instance.SetTopVisible( false, true, true, true, true, true, true, false, false, false );
        QuestManager.onQuestsUpdated += this.QuestsUpdated;
        // Reset before Setup so AddItemsToScrollBox picks the earliest future expiry from scratch
        // instead of keeping an older, smaller value.
        nextUpdate = Mathf.Infinity;
        this.Setup();
    }

    private void OnDisable()
    {
        if ( VillageManager.Instance != null ) VillageManager.Instance.SetTopVisible( true, true, true, true, true, true, true, true, true, true);
        // Pairs with the subscription in OnEnable, so a disabled menu does not rebuild on quest
        // updates.
        QuestManager.onQuestsUpdated -= this.QuestsUpdated;
    }

    public override void OnMenuClose()
    {
        if ( NotificationManager.Get() != null )
        {
            NotificationManager.Get().ClearNotifications( NotificationManager.NotificationType.New, NotificationManager.NotificationCategory.DailyGoal, true );
        }
    }

    private void Update()
    {
        if ( IntroTutorialManager.isTutorial ) return; // Do not update quests during tutorial

        this.UpdateNewQuestsTimer( Time.deltaTime );

        if ( DBTimeHelper.GetCurrentDBTimestamp() > nextUpdate )
        {
            // Cleared before the request so later frames do not send repeated refreshes while the
            // response is pending. The response path sets a new time through ScheduleNextUpdate.
            nextUpdate = Mathf.Infinity;
            this.Refresh();
        }
    }

    /// <summary>
    /// Rebuilds the whole list, animated, from the user's active quests. tutIgnore lets tutorial
    /// code run it even while the tutorial flag is set. The timer must be set before
    /// ScheduleNextUpdate, which adds secondsUntilNewQuests to the current time.
    /// </summary>
    public void Setup( bool tutIgnore = false )
    {
        if ( IntroTutorialManager.isTutorial && !tutIgnore ) return; // Do not update quests during tutorial

        this.gameObject.SetActive( true );
        isCollecting = false;

        this.InitializeNewQuestsTimer();
        scrollBox.Clear();
        this.AddItemsToScrollBox( BlitzHelper.currentUser.activeQuests, true );
        this.ConfigureEmptyListState();
        this.ScheduleNextUpdate();

        Singleton<LoadingManager>.Instance.HideSmallLoad();

        StoryDB.DoTutorialStoryIfNotDone("Daily Quests");

        QuestManager.Instance.MarkQuestsSeen();

        questsViewed = true;
        // From here on, quest updates patch the list instead of rebuilding it.
        isFirstLoad = false;
    }

    /// <summary>
    /// Shows only the quest whose questID is 1 and disables both close buttons, so the player must
    /// act on it. If no such quest exists, the list stays empty and tutorialGoalCollected stays
    /// true.
    /// </summary>
    public void SetupForTutorial()
    {
        tutorialGoalCollected = true;

        if ( blackBGCloseButton )
            blackBGCloseButton.interactable = false;
        closeButton.interactable = false;

        scrollBox.Clear();
        for ( int i = 0; i < BlitzHelper.currentUser.activeQuests.Length; i++ )
        {
            if ( BlitzHelper.currentUser.activeQuests[i].questID == 1 )
            {
                tutorialGoalCollected = false;
                ActiveQuest quest = BlitzHelper.currentUser.activeQuests[i];
                this.AddItemsToScrollBox( new[] { quest }, true );
                break; // There will only be one tutorial quest. Do not look for more.
            }
        }
    }

    public void SetupForTutorial2()
    {
    }

    /// <summary>
    /// Reconciles the rows with the current quests by ID without clearing the list. Rows whose
    /// quest is gone are removed, and quests without a row are appended unanimated. Example: rows
    /// {A,B} with current {B,C} remove A and add C. Rows whose data is not a DailyQuestData are
    /// skipped in both passes.
    /// </summary>
    private void UpdateExistingList()
    {
        List<ActiveQuest> currentQuests = new List<ActiveQuest>( BlitzHelper.currentUser.activeQuests );

        // remove quests that are no longer active
        for ( int i = 0; i < scrollBox.GetCount(); i++ )
        {
            DailyQuestData data = scrollBox.GetData<DailyQuestData>( i );
            if ( data == null ) continue;

            // After a removal i steps back, so the entry that slides into slot i is checked next.
            if ( !currentQuests.Exists( match => match.ID == data.ActiveQuest().ID ) )
            {
                scrollBox.RemoveItem( match => match == data );
                i--;
            }
        }

        // Find quests that need to be added
        List<ActiveQuest> questsToAdd = new List<ActiveQuest>();
        foreach ( ActiveQuest quest in currentQuests )
        {
            bool shouldAdd = true;
            for ( int i = 0; i < scrollBox.GetCount(); i++ )
            {
                DailyQuestData data = scrollBox.GetData<DailyQuestData>( i );
                if ( data == null ) continue;

                if ( data.ActiveQuest().ID == quest.ID )
                {
                    shouldAdd = false;
                    break;
                }
            }

            if ( shouldAdd ) questsToAdd.Add( quest );
        }

        AddItemsToScrollBox( questsToAdd, false );
        ConfigureEmptyListState();
    }

    /// <summary>
    /// Only quests whose IsVisible returns true get a row. Each future expiry earlier than
    /// nextUpdate lowers it. Example: nextUpdate is Infinity, now is 100, and expiries are 500 and
    /// 300, so nextUpdate ends at 300.
    /// </summary>
    private void AddItemsToScrollBox( IEnumerable<ActiveQuest> activeQuests, bool animated )
    {
        List<DailyQuestData> listItems = new List<DailyQuestData>();
        foreach ( ActiveQuest activeQuest in activeQuests )
        {
            if ( activeQuest.IsVisible() )
            {
                listItems.Add( new DailyQuestData( this, activeQuest, listItemSize ) );
                if ( activeQuest.expireTs < nextUpdate && activeQuest.expireTs > DBTimeHelper.GetCurrentDBTimestamp() ) nextUpdate = activeQuest.expireTs;
            }
        }
        scrollBox.AddItems( listItems, listItemPrefab, animated );
    }

    private void InitializeNewQuestsTimer()
    {
        this.secondsUntilNewQuests = DBTimeHelper.GetSecsTillNextDay();
    }

    /// <summary>
    /// Uses the frame's elapsed time rather than re-reading the clock. The seconds are truncated to
    /// an int for display.
    /// </summary>
    private void UpdateNewQuestsTimer( float secondsElapsed )
    {
        this.secondsUntilNewQuests -= secondsElapsed;
        this.newDailyQuestsTimer.text = string.Format( ScriptLocalization.TXT_SCRIPTS_Goals_NewDailyGoals, TimeStringConverter.SecToString( (int)secondsUntilNewQuests, TimeStringConverter.timeFormat.dayHourMinSec_Letters ) );
    }

    /// <summary>
    /// Takes the earliest of the daily reset time and every active quest's expiry. It then enforces
    /// a floor 20 seconds after the previous scheduled time, or after now when none was scheduled.
    /// Example: now is 1000, the reset is 3600 s away, and a quest expires at 1500 with
    /// lastNextUpdate 1500; the minimum is 1500 but the floor makes it 1520. With lastNextUpdate
    /// Infinity and an already expired quest at 900, the result is 1020.
    /// </summary>
    private void ScheduleNextUpdate()
    {
        var lastNextUpdate = nextUpdate;
        nextUpdate = DBTimeHelper.GetCurrentDBTimestamp() + secondsUntilNewQuests; //never update before the time quests reset
        for ( int i = 0; i < BlitzHelper.currentUser.activeQuests.Length; i++ )
        {
            ActiveQuest cq = BlitzHelper.currentUser.activeQuests[i];
            // Past expiries also lower the value here. The floor below keeps the refresh in the
            // future.
            if ( cq.expireTs < nextUpdate )
            {
                nextUpdate = cq.expireTs;
            }
        }

        // Updating exactly when existing quests expire often means the list updates when it's still full and that's noticeable to the player.
        // So if it's about the time of daily reset don't update. 20seconds because the server should sync before anyone is logged in.
        nextUpdate = Mathf.Max( nextUpdate, ( float.IsInfinity( lastNextUpdate ) ? DBTimeHelper.GetCurrentDBTimestamp() : lastNextUpdate ) + 20 );
    }

    /// <summary>
    /// Maps the quest's goal type, and for battle goals its type number, to the menu where that
    /// goal progresses, then closes this menu. Unlisted goal types, or battle goals with another
    /// type number, open nothing but still close the menu.
    /// </summary>
    public void GoToQuest( QuestDB.QuestDaily quest )
    {
        QuestDB.GoalType goalType = (QuestDB.GoalType)quest.goalType;
        switch ( goalType )
        {
            case QuestDB.GoalType.Summon:
                VillageManager.Instance.OpenMenuAsync( VillageManager.MenuType.Menu_HeroSummoner );
                break;
            case QuestDB.GoalType.LevelSkill:
            case QuestDB.GoalType.UseExp:
            case QuestDB.GoalType.LevelPet:
            case QuestDB.GoalType.RankupHero:
                // The collection menu is loaded first, and the grid is opened on top of it.
                VillageManager.Instance.LoadMenuAsync( VillageManager.MenuType.Menu_HeroCollection );
                VillageManager.Instance.OpenMenuAsync<menu_HeroGrid>( VillageManager.MenuType.Menu_HeroGrid, menu => menu.Setup() );
                break;

            case QuestDB.GoalType.KillMonsters:
            case QuestDB.GoalType.TypeHunt:
            case QuestDB.GoalType.WinBattle:
            case QuestDB.GoalType.FriendshipCombo:
            case QuestDB.GoalType.DealDamage:
                // Types 0 and 1 go to the map, 2 to PvP and 3 to the draft dungeon.
                if ( quest.type == 1 || quest.type == 0 )
                {
                    VillageManager.Instance.OpenMenuAsync( VillageManager.MenuType.Menu_Map );
                }
                else if ( quest.type == 2 )
                {
                    VillageManager.Instance.OpenMenuAsync<menu_Pvp>( VillageManager.MenuType.Menu_Pvp, ( menu_Pvp menu ) => menu.Setup() );
                }
                else if ( quest.type == 3 )
                {
                    VillageManager.Instance.OpenMenuAsync<menu_DraftDungeon>( VillageManager.MenuType.Menu_DraftDungeon, ( menu_DraftDungeon menu ) => menu.Setup() );
                }
                break;

            case QuestDB.GoalType.BrawlComplete:
            case QuestDB.GoalType.BrawlChampion:
                VillageManager.Instance.OpenMenuAsync<menu_Pvp>( VillageManager.MenuType.Menu_Pvp, ( menu_Pvp menu ) => menu.Setup() );
                break;
        }
        this.CloseMenu();
    }

    /// <summary>
    /// Driven by the user's quest array rather than the rows, so quests hidden by IsVisible still
    /// count as a non-empty list.
    /// </summary>
    private void ConfigureEmptyListState()
    {
        if ( BlitzHelper.currentUser.activeQuests.Length == 0 )
        {
            this.emptyListState.gameObject.SetActive( true );
        }
        else
        {
            this.emptyListState.gameObject.SetActive( false );
        }
    }

    private void Refresh()
    {
        // Requests new list. When the response returns the list is updated
        QuestManager.Instance.RefreshQuestList();
    }

    /// <summary>
    /// Reads the user's quest array rather than the newQuests argument. After the list is built,
    /// the next refresh time is set and the quests are marked seen again.
    /// </summary>
    private void QuestsUpdated(List<ActiveQuest> newQuests)
    {
        // this callback is invoked after a refreshquests is called. We do not know the number of quests received until now.

        if (isFirstLoad)
            this.Setup();
        else
            this.UpdateExistingList();

        this.ScheduleNextUpdate();

        QuestManager.Instance.MarkQuestsSeen();
    }

    /// <summary>
    /// Starts the server claim only when none is running. The quest's row and its action
    /// notification are removed at once, before the server answers.
    /// </summary>
    public void CollectRewards(ActiveQuest activeQuest, RectTransform rt)
    {
        if ( !isCollecting )
        {
            isCollecting = true;
            StartCoroutine( CollectRewardSequence( activeQuest, rt ) );
        }

        //remove this item from the displayed list
        for ( int i = 0; i < scrollBox.GetCount(); i++ )
        {
            DailyQuestData data = scrollBox.GetData<DailyQuestData>( i );
            if ( data.ActiveQuest().ID == activeQuest.ID )
            {
                scrollBox.RemoveAt( i );
                break;
            }
        }

        this.ConfigureEmptyListState();

        NotificationManager.Get().ClearNotification( activeQuest.ID, NotificationManager.NotificationType.ActionAvailable, NotificationManager.NotificationCategory.DailyGoal, true );
    }

    /// <summary>
    /// Sends the claim, and the response callback removes the quest from QuestManager and opens the
    /// rewards screen. The loop ends as soon as either flag is set. The response sets
    /// serverResponded before showing rewards, so the coroutine finishes once the server has
    /// answered.
    /// </summary>
    private IEnumerator CollectRewardSequence(ActiveQuest activeQuest, RectTransform rt)
    {
        bool serverResponded = false;
        bool rewCollectDone = false;

        ServerManager.Instance.SendMSG_claimQuestReward( activeQuest.ID, (ServerObjects.ServerObj_Response resp) => 
        {
            serverResponded = true;

            QuestManager.Instance.RemoveQuest(activeQuest);

            menu_ShowRewards.ShowRewards( resp, ( b ) => rewCollectDone = true );
        });

        while ( !serverResponded && !rewCollectDone )
        {
            yield return null;
        }

        // Frees the guard so another claim can start.
        isCollecting = false;
        tutorialGoalCollected = true;
    }
}
