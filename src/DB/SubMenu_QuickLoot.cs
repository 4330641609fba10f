/*
 * Runs the quick-loot popup for the battle selected on the map. Setup fills a horizontal scrolling
 * list with the battle's currency, item and hero-piece rewards, adds crafting rewards from reward
 * events scheduled for the current date, and caches the loot and stamina costs. ButtonGO blocks
 * input and waits for a battle ID. It then either shows an out-of-tokens tooltip or calls
 * PerformQuickLoot, which sends the quick-loot message to the server. The server's reply opens the
 * reward sequence screen, and when that screen finishes, RewardListItemAnimate clears the list and
 * calls Setup again. Update refreshes the button state, hero-piece timers and scroll gradients
 * each frame, and OnDisable undoes what Setup locked.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using UnityEngine;
using ServerObjects;
using UnityEngine.UI;

namespace DB
{
  public partial class SubMenu_QuickLoot : MonoBehaviour
  {
    //called by button
    public void PerformQuickLoot()
    {
      quickLootPressed = true;
      // BattleInitData is cleared before QuickLootRoutine sends the server request.
      BattleInitData.Reset();
      StartCoroutine(QuickLootRoutine());
    }

    public void ButtonHideItem( GameObject obj ) 
    {
      // Plays the hide animation on the given object and re-enables the start button that ButtonGO
      // disables.
      ZoopAnimation.StartZoop (obj, false, null);
      m_ButtonStart.interactable = true;
    }

		// Use this for initialization
		public void Start() {
      // The row templates stay inactive. Setup clones them and activates only the clones, and
      // DestroyRows skips the templates by reference.
      m_GenericItemPanel.SetActive (false);
      m_HeroPiecePanel.SetActive (false);
      m_RewardsBG.SetActive (false);

      //IF you go back in scene while object is active, we dont really deactivate it, so we have to put it back on our canvas
      m_ItemRewardArea.SetParent (VillageManager.Instance.fxCamera.transform);
      m_ItemRewardArea.gameObject.SetLayer ("fx");
      // These local values are relative to the fx camera because of the reparenting above: the
      // area sits in front of it at one tenth scale.
      m_ItemRewardArea.GetComponent<RectTransform>().localPosition = new Vector3 (0, 2, 100);
      m_ItemRewardArea.GetComponent<RectTransform>().localRotation = Quaternion.Euler (new Vector3 (0,0,0));
      m_ItemRewardArea.GetComponent<RectTransform>().localScale = new Vector3 (.1f, .1f, .1f);

      //IF you go back in scene while object is active, we dont really deactivate it, so we have to put it back on our canvas
      m_OpenedFX.transform.SetParent (VillageManager.Instance.fxCamera.transform, false);
      // SetParent with false keeps the effect's local values, which are then overwritten below so
      // it sits at a fixed spot in front of the fx camera.
      m_OpenedFX.gameObject.SetLayer ("fx");
      m_OpenedFX.transform.localPosition = new Vector3 (0, -8, 65);
      m_OpenedFX.transform.localRotation = Quaternion.Euler (new Vector3 (0,0,0));
      m_OpenedFX.transform.localScale = new Vector3 (1, 1, 1);

    }

    public void Setup()
    {
      // Locks the map's location carousel while the popup is shown. OnDisable unlocks it and sets
      // the ready flag back to true.
      m_MenuMap.m_CarouselReady = false;
      m_MenuMap.m_LocationCarousel.Lock();

      // Setup also runs again after a loot completes, so it removes the input blocker that
      // ButtonGO raised.
      LoadingManager.Instance.DisableInputBlocker();

      BattleDB.BattleRewardObj s_BattleRewardsObj = BattleDB.GetBattleRewards( m_MenuMap.GetBattleID() );
      // Each entry carries an item, a minimum and maximum quantity and a chance, as the loop below
      // reads them. Event rewards are appended to this same list.
      var battleItems = BattleDB.FlattenBattleRewardsIntoQCI( m_MenuMap.GetBattleID(), false );

      int curType = s_BattleRewardsObj.currencyType; 
      // The first row is the currency reward, showing the battle's minimum to maximum currency.
      GameObject curItem = Instantiate(m_GenericItemPanel);
      curItem.gameObject.transform.SetParent(m_ScrollingPanelParent.transform,false);
      curItem.gameObject.SetActive(true);
      curItem.GetComponent<listItem_GenericItem>().SetupCurrency( curType, s_BattleRewardsObj.minCurrency, s_BattleRewardsObj.maxCurrency, false, true);

//In case the battle changes map mode
			BattleDB.BattleDBItem dbItem = BattleDB.GetAllBattles()[ m_MenuMap.GetBattleID() ];
			// A zero battle, zone or difficulty on an event battle acts as a wildcard. For
			// example, an entry with battleID 0, zoneID 5 and difficulty 0 adds its crafting
			// rewards to every battle in zone 5 at any difficulty. Entries with craftingID 0 add
			// nothing.
			foreach( RewardEvent rewardEvent in GSSchedule.GetSchedulablesForCurrentDate<RewardEvent>() )
			{
				// Events without a battle list are skipped.
				if( rewardEvent.battles != null )
					for( int i = 0 ; i < rewardEvent.battles.Count ; i++ )
					{
						GSRewardEventBattle reb = rewardEvent.battles[ i ];
						if( reb.battleID == 0 || reb.battleID == m_MenuMap.GetBattleID() )
							if( reb.zoneID == 0 || reb.zoneID == dbItem.zoneID )
								if( reb.difficulty == 0 || reb.difficulty == menu_Map.s_SelectedDifficulty )
									if( reb.craftingID != 0 )
										battleItems.AddRange( CraftingDB.FlattenCraftQC( reb.craftingID ) );
					}
			}

			// Entries whose chance is zero or less never get a row. Hero pieces use their own
			// panel. Consumables, gear and every other category get the generic panel through the
			// same Setup call.
			foreach( CraftingDB.QuantityChanceItem curItemObj in battleItems ) //Check to make sure there is a bit of a chance to get it before showing
			{

        //Note: I check the category to see what type to instantiate as listItem_GenericItem takes a different
        //parameter to hero pieces, or 2, or 3 compared to the region items/battlerewards.
				if ( curItemObj.item.category == (int)ItemCategory.Hero_Piece && curItemObj.chance > 0 )
        { //hero piece
					bool isResetting = false;
					// A reset time above zero is a timestamp. The row gets the seconds left until
					// it, and Update refreshes that count every frame. Otherwise the row gets -1
					// and no reset state.
					int resetTime = BattleDB.GetBattlePieceResetTime( m_MenuMap.GetBattleID() );
					float timeSeconds = -1;
					if( resetTime > 0 )
					{
						isResetting = true;
						timeSeconds = DBTimeHelper.SecondsUntilTimestamp( resetTime );
					}

          GameObject curHeroItem = Instantiate(m_HeroPiecePanel);
          curHeroItem.gameObject.transform.SetParent(m_ScrollingPanelParent.transform,false);
          curHeroItem.gameObject.SetActive(true);
          string rewardString = string.Empty;
          // A fixed amount of 3 shows as "x3", and a range of 2 to 5 shows as "2-5".
          if ( curItemObj.minQuantity == curItemObj.maxQuantity)
            rewardString =  "x" + curItemObj.minQuantity;
          else
            rewardString = curItemObj.minQuantity + "-" + curItemObj.maxQuantity;


					curHeroItem.GetComponent<listItem_HeroPiece>().Setup( curItemObj.item, rewardString, isResetting, timeSeconds , true, true);
          // Kept so Update can refresh this row's reset timer. The list is cleared together with
          // the rows in OnDisable and RewardListItemAnimate.
          m_HeroPieces.Add( curHeroItem );

        } else if (curItemObj.item.category == (int)ItemCategory.Consumable_Item && curItemObj.chance > 0)
        { //generic item
          GameObject curGenericItem = Instantiate(m_GenericItemPanel);
          curGenericItem.gameObject.transform.SetParent(m_ScrollingPanelParent.transform,false);
          curGenericItem.gameObject.SetActive(true);
          curGenericItem.GetComponent<listItem_GenericItem>().Setup( curItemObj.item, curItemObj.minQuantity, curItemObj.maxQuantity, false, true);
        }
				else if (curItemObj.item.category == (int)ItemCategory.Gear && curItemObj.chance > 0)
        { //Gear
          GameObject curGenericItem = Instantiate(m_GenericItemPanel);
          curGenericItem.gameObject.transform.SetParent(m_ScrollingPanelParent.transform,false);
          curGenericItem.gameObject.SetActive(true);
          curGenericItem.GetComponent<listItem_GenericItem>().Setup( curItemObj.item, curItemObj.minQuantity, curItemObj.maxQuantity, false, true);
        }
        else if( curItemObj.chance > 0)
        { //Fallback
          GameObject curGenericItem = Instantiate(m_GenericItemPanel);
          curGenericItem.gameObject.transform.SetParent(m_ScrollingPanelParent.transform,false);
          curGenericItem.gameObject.SetActive(true);
          curGenericItem.GetComponent<listItem_GenericItem>().Setup( curItemObj.item, curItemObj.minQuantity, curItemObj.maxQuantity, false, true);
        } 
      }

			// m_QuickCost is compared against quick-loot stamina in Update every frame.
			m_QuickCost = BattleDB.GetQuickLootCost( m_MenuMap.GetBattleID() );
			m_StamCost = BattleDB.GetBattleStaminaCost( m_MenuMap.GetBattleID() );

      m_TimeScrollCost.text = m_QuickCost.ToString();

    }

    public void ButtonGO()
    {
      // The button stays off until WaitForBattleID fails its resource check or
      // RewardListItemAnimate finishes; both paths re-enable it.
      m_ButtonStart.interactable = false;
      LoadingManager.Instance.EnableInputBlocker();
      StartCoroutine (WaitForBattleID());

    }

    private void OnDisable()
    {
      // The rows are destroyed and then unparented from the list.
      DestroyRows();
      // Clearing the list keeps Update from touching destroyed rows.
      m_HeroPieces.Clear();

      m_MenuMap.m_LocationCarousel.Unlock();
      m_MenuMap.m_CarouselReady = true;
    }

    private void DestroyRows()
    {
      // Destroy takes effect only at the end of the frame, so the rows are also detached at once.
      // This lets Setup, called straight afterwards in RewardListItemAnimate, start from an empty
      // parent. Template panels are skipped so they survive.
      foreach (Transform row in m_ScrollingPanelParent.transform)
        if (row.gameObject != m_GenericItemPanel && row.gameObject != m_HeroPiecePanel)
          Destroy(row.gameObject);
      m_ScrollingPanelParent.transform.DetachChildren();
    }

    private void Update()
    {

      // Any click or tap hides the out-of-tokens tooltip that WaitForBattleID shows.
      if( Input.GetMouseButtonDown( 0 ) )
      {
        if( OutOfLootTokensTooltip != null )
        {
          ZoopAnimation.StartZoop( OutOfLootTokensTooltip, false, null );
        }
      }

			// Greys the start button and colours the cost when quick-loot stamina is below the
			// cost; for example, stamina 2 against a cost of 3 desaturates it. Only the look
			// changes here, not the button's interactable state.
			if( Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina() >= m_QuickCost )
			{
				UIDesaturater.SetDesaturated( m_ButtonStart.gameObject, false );
				m_TimeScrollCost.color = Color.white;
			}
			else
			{
				UIDesaturater.SetDesaturated( m_ButtonStart.gameObject, true );
				m_TimeScrollCost.color = ColorConstants.outOfResources;
			}

			// Each hero-piece row whose stored time is still above zero gets a fresh seconds
			// count. A row whose time has reached zero or less has its reset panel hidden and its
			// greyscale removed, and it is not counted down again.
			int resetTime = BattleDB.GetBattlePieceResetTime( m_MenuMap.GetBattleID() );
			if( resetTime > 0 )
			{
				foreach(GameObject item in m_HeroPieces)
				{
					listItem_HeroPiece hp = item.GetComponent<listItem_HeroPiece>();
					if( hp.m_ResetTimer != null )
					{
						if( hp.m_ResetTime > 0 )
						{
							hp.m_ResetTime = DBTimeHelper.SecondsUntilTimestamp( resetTime );
							hp.m_ResetTimer.text = TimeStringConverter.SecToString( (int)hp.m_ResetTime , TimeStringConverter.timeFormat.dayHourMinSec_Letters );
						}
						else
						{
							hp.m_LootResetPanel.SetActive( false );
							hp.m_Desaturater.SetGreyscaled( false );
						}
					}
				}
			}


      // The ScrollRect sits two levels above the row parent in the hierarchy.
      ScrollRect s_ScrollRectRewards = m_ScrollingPanelParent.transform.parent.parent.GetComponent<ScrollRect>();
      if (s_ScrollRectRewards != null) 
      {
        // See if all of the content in s_ScrollRectRewards fits into its viewport
        Rect viewportSize = s_ScrollRectRewards.viewport.rect;
        // The gradients hint at hidden content. Neither shows when the content is narrower than
        // the viewport. Otherwise the left one shows unless the list is scrolled to the start, and
        // the right one unless it is at the end. The epsilon absorbs float error near 0 and 1.
        if (viewportSize.width > s_ScrollRectRewards.content.rect.width) 
        { // Entire width fits inside viewport, no need for any scrolling and no need to show gradients.
          m_GradientLeft.SetActive(false);
          m_GradientRight.SetActive(false);
        } else 
        { //Horizontal scroll bar is active, turn on gradients for left & right unless they are at the start of the bar.
          m_GradientLeft.gameObject.SetActive(s_ScrollRectRewards.normalizedPosition.x > Util.SUPER_LOW_PRECISION_EPSILON);
          m_GradientRight.SetActive(s_ScrollRectRewards.normalizedPosition.x < 1.0f - Util.SUPER_LOW_PRECISION_EPSILON);
        }
      }
    }


 
    private bool OpenChest() {

      // Sets the "death" bool on every animator under the chest instance. The method returns true
      // whether or not a chest instance exists.
      m_Opened = true;

      Singleton<AudioManager>.Instance.PlaySoundAndForget ("ui_battlechest_open");
      m_ItemRewardArea.gameObject.SetActive(true);

      if (mChestInstance != null) {
        Animator[] s_ChestInstances = mChestInstance.GetComponentsInChildren<Animator> ();
        foreach (Animator s_Animator in s_ChestInstances) {
          if( s_Animator != null)
            s_Animator.SetBool ("death", true);
        }
        return true;
      }

      return true;
    }

    /// <summary>
    /// This is linked to the "Tap Screen to Close" button within scene, which get's activated once all rewards(hero pieces) are activated
    /// </summary>
    public void ButtonTapToClose()
    {
      m_close = true;
    }

    private IEnumerator WaitForBattleID()
    {
      // Polls once per frame until the map reports a battle ID above zero.
      yield return new WaitUntil (() => m_MenuMap.GetBattleID () > 0);

			// Checks the cost against the user's kitsune resource. On failure, input is unblocked,
			// the tooltip pops up and the button is re-enabled, so the player can try again.
			int quickCost = BattleDB.GetQuickLootCost( m_MenuMap.GetBattleID() );
			//not enough Kitsune, show popup
			if( !BlitzHelper.currentUser.UserHasResources( LocalUser.UserResoureType.kitsune, quickCost, false ) )
			{
				LoadingManager.Instance.DisableInputBlocker();
				ZoopAnimation.StartZoop( OutOfLootTokensTooltip, true, null );
				m_ButtonStart.interactable = true;
			}
			else
			{
				PerformQuickLoot();
				yield return null;
			}
    }
    
    private IEnumerator QuickLootRoutine()
    {
      // The server reply is handled in this callback. The quest notification below runs right
      // after sending, not inside the callback.
      ServerManager.Instance.SendMSG_quickLoot(m_MenuMap.GetBattleID (),( response ) => 
        {    
          IntroTutorialManager.AddTutorialKey (IntroTutorialManager.ConditionalTutType.QUICK_LOOT);

					int battleStamCost = BattleDB.GetBattleStaminaCost( m_MenuMap.GetBattleID() );
          // Analytics logs the quick loot as a battle start and an immediate win, with an empty
          // hero list and the battle's stamina cost.
          Singleton<AnalyticsManager>.Instance.DoBattleStart (response, "quick_loot", "pve", m_MenuMap.GetBattleID (), new List<int>(), battleStamCost);
          Singleton<AnalyticsManager>.Instance.DoBattleEnd (response, true, "quick_loot", m_MenuMap.GetBattleID ());

          // Opens the reward sequence screen with the server response. Its completion callback
          // fades any tintable items in the reward area to alpha zero and starts
          // RewardListItemAnimate to rebuild the popup.
          VillageManager.Instance.OpenMenu<RewardSequenceScreen> ( VillageManager.MenuType.Menu_RewardSequence, ( menu ) => 
            {
              menu.Setup( response, RewardSequenceScreen.Skintype.Treasure , ()=>
                {
                  foreach (Transform curItemTran in m_ItemRewardArea)
                  {
                    UITintable uiT = curItemTran.GetComponent<UITintable>();

                    if (uiT == null)
                      continue;

                    uiT.SetAlpha(0);
                  }

                  Dictionary <int, List<Character>> s_Enemies = GSBattleEnemy.GetBattleEnemies( m_MenuMap.GetBattleID() );
                  List<Character> fullEnemyList = new List<Character>();
                  
                  // Enemy waves are looked up by keys 1 to Count. The dictionary's keys must
                  // therefore run without gaps from 1, or the lookup throws.
                  for (int i = 1; i <= s_Enemies.Count; i++)
                  {
                    foreach (Character curEnemy in s_Enemies[i])
                      fullEnemyList.Add(curEnemy);
                  }

                  StartCoroutine (RewardListItemAnimate());
                  
                },null,true);
            });
      });

      QuestManager.Instance.OnBattleQuickLooted( m_MenuMap.GetBattleID() );

      yield return null;
    }
    
    private IEnumerator RewardListItemAnimate() 
    {
      m_TapToClose.SetActive (true);
      m_close = false;
      
      m_TapToClose.SetActive (false);
      m_QuickLootPopUp.SetActive (true);
      // Old rows go first, so that Setup rebuilds the list for the same battle with current event
      // rewards and reset timers.
      DestroyRows();
      m_HeroPieces.Clear();
      
      Setup();
      
      m_ButtonStart.interactable = true;
      
      //Clean up ItemRarea
      m_ItemRewardArea.DetachChildren();
      m_ItemRewardArea.gameObject.SetActive(false);
      
      m_HeroPieceRewardsItems.Clear();
      
      // Waits one frame before hiding the rewards background.
      yield return null;
      
      m_RewardsBG.SetActive (false);
      
    }

  }
}
