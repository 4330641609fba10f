using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using I2.Loc;
using Core;
using ServerObjects;

public partial class MapHeroPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ScrollBox2ListItem<MapHeroPanelData>, ScrollBox2ListItem
{
	/// <summary>
	/// Returns 0 when no unit has been assigned; IsItem treats a zero unit ID as an item panel.
	/// </summary>
	public int GetUnitID(){ return m_UnitID; }
	public int GetItemID(){ return m_ItemID; }
	public string GetItemStringID(){ return m_ItemStringID; }
	public int GetItemCount(){ return m_ItemCount; }
	public Action<CharacterRestriction, int> m_UnitBorrowAction { get; private set; }

	/// <summary>
	/// Locking strips the click listeners, and the hold listeners too unless a hold action is set.
	/// Hero panels also lose their hold, drag and click actions, so unlocking must rebuild them
	/// through AssignInputActions. Item panels keep their actions so they can be re-enabled later.
	/// </summary>
	public bool isLocked {
		get{
			return _isLocked;
		} 
		set{
			_isLocked = value;
			if( _isLocked )
			{
				if( m_InfoButton != null )
				{
					if( m_InfoButton.onClick != null )
						m_InfoButton.onClick.RemoveAllListeners();

					// The hold listener stays when a hold action exists, so a locked panel can
					// still open its info on hold.
					if( m_InfoButton.onHold != null && m_HoldAction == null )
						m_InfoButton.onHold.RemoveAllListeners();
				}
				// Item panels keep their actions so EnableItem can restore input without rerunning
				// setup.
				if( !IsItem() )
				{
					m_HoldAction = null;
					m_DragAction = null;
					m_ClickAction = null;
				}
			}
			else
			{
				AssignInputActions();
			}
		}
	}
	public Character GetCharacter(){ return m_Character; }

	void Update()
	{
		// Power is refreshed whenever the character's display power drifts, even while the panel
		// is locked.
		if(m_Character != null && !Core.Util.Approximately(m_Character.displayPower, m_Power))
			UpdatePower();

		// stopUpdate is set once the quest timer reaches zero, so the timer text is not
		// rewritten after that until the panel is bound to a quest again.
		if (!stopUpdate) UpdateTimeRemaining();
		
		if( isLocked ) return;

		//This begins the drag and swap process.
		if (Input.GetMouseButtonDown(0)){
			if(m_InfoButton != null)
			{
				// The screen rect is only refreshed while the pointer is over the button.
				// Otherwise the last cached rect is used, which stays empty until the first hover.
				if(hoveringOver)
					m_CurrentRect = Core.Util.ScreenRectForRectTransform(m_InfoButton.GetComponent<RectTransform>());
			}

			if(m_CurrentRect.Contains(Input.mousePosition))
			{
				m_InTouch = true;
				m_InitialTouchPosition = Input.mousePosition;
			}
		}

		if(m_InTouch)
		{
			bool tutorialDrag = IntroTutorialManager.isTutorial && IntroTutorialManager.easyHeroPanelDrag;
			Vector2 currentDelta = (Vector2)Input.mousePosition - m_InitialTouchPosition;
			// Only the sideways distance is taken as absolute. Vertical movement counts only
			// upward, so dragging down never triggers the drag action.
			currentDelta.x = Mathf.Abs(currentDelta.x);

			// For example, with a 200 by 100 rect: moving sideways more than 80 cancels the touch,
			// moving up more than 10 drags, and moving up more than 5 drags once the pointer is
			// above the top edge.
			float threshold = m_CurrentRect.width * 0.4f;
			float pickerThreshold = m_CurrentRect.height * 0.05f;
			float dragThreshold = m_CurrentRect.height * 0.1f;

			//This stops the process immediately when the mouse leaves the rect during a drag.
			if(!Input.GetMouseButton(0) || (!tutorialDrag && currentDelta.x > threshold)){
				m_InTouch = false;
			}
			else if((currentDelta.y > dragThreshold) || (currentDelta.y > pickerThreshold && Input.mousePosition.y > m_CurrentRect.yMax))//Die panel or hero picker activation
			{
				if(m_DragAction != null)
				{
					if(hoveringOver || tutorialDrag)
					{
						// The touch is cleared before the callback so the drag action fires only
						// once per press.
						m_InTouch = false;
						m_DragAction();
					}
				}
			}
		}
	}

	/// <summary>
	/// The Advanced and Item setup types configure the panel. Every other type falls through and
	/// only logs a warning.
	/// </summary>
	public void Setup(MapHeroPanelData data)
	{
		m_Data = data;
		switch(data.SetupType)
		{
		case MapHeroPanelData.SetupFunction.Advanced:
			// m_restriction is passed as it was before this call. The restriction stored by
			// SetCharacterRestriction is reapplied on every rebind.
			AdvancedSetUp(data.Index, data.Character, data.UnitSelectedAction, data.UnitDragAction, data.UnitHoldAction, m_restriction);
			AwayOnQuest(data.SideQuest);
			// SetSelected runs after AwayOnQuest, so on a panel locked by a quest, selection is
			// ignored.
			SetSelected(data.Selected);
			return;
		case MapHeroPanelData.SetupFunction.Item:
			SetupAsItem(data.Index, data.ItemID, data.ItemStringID, data.ItemCount, data.Picker, data.UnitSelectedAction, data.UnitDragAction);
			return;
		case MapHeroPanelData.SetupFunction.Simple:
		default:
			break;
		}
		Debug.LogWarningFormat("Unsupported setup type! {0}", data.SetupType);
	}

	public void AdvancedSetUp(int index, Character character, Action<Character, int> unitSelectedAction, Action<Character, int> unitDragAction, Action<Character, int> unitHoldAction = null, CharacterRestriction restriction = null)
	{
		//This sets up a panel with heroes that can be selected and dragged to swap with other panels.
		m_UnitSelectedAction = unitSelectedAction;
		m_UnitDragAction = unitDragAction;

		m_UnitHoldAction = unitHoldAction;

		m_Character = character;
		// The character must not be null; its fields are read directly.
		heroImage = m_CharacterPortrait.GetComponent<Image>();
		m_Index = index;
		m_ClassID = character.classID;
		m_UnitID = character.unitID;

		m_CharacterPortrait.InitializeStaticCharacter(character);

		//Reset the highlight.
		if(m_Selected != null)
			m_Selected.SetActive(false);

		// Input actions are bound before the rest of the display, so the listeners are ready even
		// if a later step fails.
		AssignInputActions();

		if (m_HeroRank != null)
			m_HeroRank.SetStars(character.rank, -10);
		
		// Power
		UpdatePower();

		// Rarity Text
		if(m_RarityText != null)
		{
			m_RarityText.text = character.localizedDisplayRarity.ToUpper();
			m_RarityText.color = character.rarityColor;
		}

		UpdatePetDisplay();

		// Set Up simple portion
		SimpleSetUp(character.classID, character.displayPower, index);
		m_UnitID = character.unitID;

		if(m_Data != null && m_Data.OverridePowerLevels)
			SetLevel(m_Data.OverriddenRarity, m_Data.OverriddenLevel, m_Data.OverriddenMaxLevel);

		if(character.isMaxRank && m_CharacterPortrait.m_RarityImage != null)
			m_CharacterPortrait.m_RarityImage.SetSprite(character.maxRarityIcon);

		if(restriction != null)
			SetRestriction(restriction);
	}

	public CharacterRestriction GetRestriction()
	{
		return m_restriction;
	}

	private void SetRestriction(CharacterRestriction restriction)
	{
		// Tooltip
		if(m_CharacterPortrait.m_TooltipButton != null)
			m_CharacterPortrait.m_TooltipButton.SetTooltip(restriction.TooltipID);

		switch(restriction.RestrictionType)
		{
			case CharacterRestrictionType.Character:
			{
				m_CharacterPortrait.InitializeStaticCharacter(GSCharacter.ByID(restriction.RestrictionID));
				m_CharacterID = restriction.RestrictionID;
				break;
			}

			case CharacterRestrictionType.Affinity:
			{
				m_CharacterPortrait.InitializeAffinity(restriction.RestrictionID);
				break;
			}

			default:
			{
				Debug.LogError("MapHeroPanel.SetRestriction: Restriction "+restriction.RestrictionID + "\" is an unsupported type of restriction.");
				break;
			}
		}
	}

	// Some places don't use the resource values initialized into the character, so we need a way to pass that in directly
	// such as displaying the side quest team.
	// classID & power particularly.
	public void SimpleSetUp(int classID, float power, int index = 0)
	{
		//This sets up a panel with heroes that cannot be swapped with other panels.

		m_Index = index;
		heroImage = m_CharacterPortrait.GetComponent<Image>();

		if(m_Selected != null)
			m_Selected.SetActive(false);

		// This looks up the first owned unit with the same class, which may differ from the
		// character passed to AdvancedSetUp.
		List<Character> chars = BlitzHelper.currentUser.units.Values.ToList();
		Character character = chars.Where(i => i.classID == classID).FirstOrDefault();
		// The class ID must resolve to static data; the result is dereferenced without a check.
		GSCharacter staticInfo = GSCharacter.ByClassID(classID);

		m_ClassID = staticInfo.classID;

		if(character != null)
		{
			m_UnitID = character.unitID;
			// Max Text
			if(m_MaxLevel != null)
			{
				m_MaxLevel.gameObject.SetActive(character != null && character.level >= character.maxLevel);
				m_MaxLevel.SetSprite(character.rarity <= GSRarity.Legendary ? "regular_gradient" : "legendary_gradient");
			}
		}

		if(m_LevelText != null)
			m_LevelText.SetActive(false);
			
		m_CharacterPortrait.InitializeStaticCharacter(staticInfo);
		m_Power = power;
	}

	public void SimpleRestrictedSetUp(CharacterRestriction restriction, int index)
	{
		if(restriction != null)
			SetRestriction(restriction);

		m_Index = index;
	}

	public void Setup(Character character)
	{
		m_Character = character;
		heroImage = m_CharacterPortrait.GetComponent<Image>();

		if(m_Selected != null)
			m_Selected.SetActive(false);

		if(m_LevelText != null)
			m_LevelText.SetActive(false);

		m_CharacterPortrait.InitializeStaticCharacter(m_Character);
		UpdatePetDisplay();
	}

	public void SetupAsItem(int index, int itemID, string itemStringID, int count, subMenu_HeroPicker picker, Action<Character, int> unitSelectedAction, Action<Character, int> unitDragAction)
	{
		int validHeroCount = picker.CountValidHeroes();
		m_Index = index;
		m_ItemID = itemID;
		m_ItemStringID = itemStringID;

		// With no valid heroes, both click and hold only open the item's tooltip.
		if(validHeroCount > 0)
		{
			//If Leveling events are starting then this opens the hero picker.
			m_UnitSelectedAction = unitSelectedAction;
			m_UnitDragAction = unitDragAction;

			// An empty hold action still takes priority over the drag fallback in
			// AssignInputActions.
			m_ItemHoldAction = (itemId) => { };
		}
		else
		{
			//Otherwise it opens a tooltip describing the item.
			m_UnitSelectedAction = (character, itemId) => Tooltip.Get().OpenTooltip("Item" + m_ItemID + "TT");
			m_UnitDragAction = null;

			m_ItemHoldAction = (itemId) => Tooltip.Get().OpenTooltip("Item" + itemId + "TT");
		}

		m_CharacterPortrait.InitializeItemPortrait(itemID);

		m_ItemCount = count;
		m_ItemArea.SetActive(true);
		m_ItemCountText.gameObject.SetActive(true);
		// For example, a count of 3 shows "x3".
		m_ItemCountText.text = string.Format("x{0}", m_ItemCount.ToString());

		m_ItemMultiplierText.gameObject.SetActive(true);
		GSDiceEventItem staticInfo = GSDiceEventItem.ByID(m_ItemStringID);
		m_ItemMultiplierText.text = string.Format("x{0} XP", GSDiceEventItem.ByID(m_ItemStringID).xpMultiplier.ToString());
		m_HeroPower.gameObject.SetActive(false);
		m_PowerIcon.gameObject.SetActive(false);
		m_MaxLevel.gameObject.SetActive(false);

		if(m_LevelText != null)
			m_LevelText.SetActive(false);

		m_Selected.SetActive(false);

		AssignInputActions();

		// A stack with zero or fewer items is locked and greyed out straight away.
		if(m_ItemCount <= 0)
			DisableItem();
	}

	public void SetLevel(int rarity, int level, bool max)
	{
		// Used for showing disabled xp portrait
		if(powerArea != null)
			powerArea.SetActive(false);
		else if(m_HeroPower != null && m_HeroPower.transform.parent != null)
			m_HeroPower.transform.parent.gameObject.SetActive(false);

		// In tournament, show level instead of power
		if(m_LevelText != null)
		{
			m_LevelText.SetActive(true);

			if(m_Gradient != null)
				m_Gradient.SetSprite(rarity <= GSRarity.Legendary ? "regular_gradient" : "legendary_gradient");
			if(m_Level != null)
			{
				if(max)
					m_Level.text = LocUtil.Localize("TXT_UI_Tournament_MaxLevel");
				else
					m_Level.text = LocUtil.Localize("TXT_SCRIPTS_Generic_LV") + " " + level;
			}
				
			// The tooltip lists the level cap for each rarity, from rarity 1 up to
			// SpecialLegendary.
			TooltipButton tt = m_LevelText.GetComponentInChildren<TooltipButton>();
	
			if(tt != null)
			{
				StringBuilder sb = new StringBuilder();

				for(int i = 1; i <= GSRarity.SpecialLegendary; i++)
				{
					sb.Append(LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[i]));
					sb.Append(": <color=#"+ColorUtility.ToHtmlStringRGB(ColorConstants.skillNameYellow)+">");
					sb.Append(LocUtil.Localize("TXT_UI_Generic_Level"));
					sb.Append(" ");
					sb.Append(TournamentEvent.currentEvent.GetLevelForRarity(i).ToString());
					sb.Append("</color>\n");	
				}

				// This removes the trailing newline after the last rarity line.
				sb = sb.Remove(sb.Length - 1, 1);

				tt.SetCustomTooltip(LocUtil.Localize("TXT_Tournament_Tooltip_LevelCaps"), sb.ToString());
			}
		}

		// Used for showing MAX instead of full power
		if(m_MaxLevel != null)
			m_MaxLevel.gameObject.SetActive(false);
	}

	// Hide a mapheroPanel that represents an item that can no longer be used.
	public void ConsumeItem()
	{
		// The count can go below zero when this is called on a panel that is already empty. The
		// text then shows the negative value.
		m_ItemCount--;
		m_ItemCountText.text = string.Format("x{0}", m_ItemCount.ToString());

		if(m_ItemCount <= 0)
		{
			DisableItem();
		}
	}

	public bool IsItem()
	{
		// A panel with no unit ID counts as an item, including a freshly set up simple panel.
		if(m_UnitID == 0 || m_ItemID > 0)
			return true;

		return false;
	}

	public bool IsValidRandomSelection()
	{
		// Panels showing the max-level badge are excluded from random picks.
		return !m_IsSelected && !IsItem() && !m_MaxLevel.gameObject.activeSelf;
	}

	public void DisableItem()
	{
		//Set this item to indicate that it cannot be selected and can not be dragged anywhere.
		if(!IsItem())
			return;

		isLocked = true;
		m_CharacterPortrait.Desaturate(true);
	}

	public void EnableItem()
	{
		if(!IsItem())
			return;

		isLocked = false;
		m_CharacterPortrait.Desaturate(false);
	}

	public void AffinitySetUp(string affinity, int index = 0)
	{
		m_Index = index;
		m_CharacterPortrait.InitializeAffinity(affinity);
	}

	public void RequiredTextEnable(bool enable)
	{
		if(m_RequiredText != null)
			m_RequiredText.gameObject.SetActive(enable);
	}

	public void InvalidateCharacter()
	{
		m_Character = null;
		m_ClassID = -1;
		UpdatePetDisplay();
	}

	public void Unselect()
	{
		//Turns off this panel's ability to reorder. Useful when a unit is in use for something
		if(m_Selected != null)
			m_Selected.SetActive(false);
	}

	public void Select()
	{
		//Turns on this panel's ability to reorder.
		if( isLocked ) return;

		if(m_Selected != null)
			m_Selected.SetActive(true);
	}

	public void SetSelected(bool selected)
	{
		if(this.isLocked) return;

		//Marks this panel has having been chosen by the players selection for something. (if the player has selected a hero for events but they can interchange panels, this will keep track of who is still available to be picked)
		m_IsSelected = selected;

		if(m_Data != null) m_Data.Selected = selected;

		// Chosen hero panels are hidden entirely, while item panels stay visible.
		if(!IsItem())
			this.gameObject.SetActive(!selected);
	}

	public void SetDisabled(bool disabled)
	{
		if( m_IsSelected ) return;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		hoveringOver = true;

		if( isLocked ) return;
		if(m_Dragging)//This is two seperate if statements because of how specific we have to be so we dont cause problems later on. (originally combined them and was causing bugs)
			m_Selected.SetActive(true);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		hoveringOver = false;

		if( isLocked ) return;
		if(m_Dragging)//This is two seperate if statements because of how specific we have to be so we dont cause problems later on. (originally combined them and was causing bugs)
			m_Selected.SetActive(false);
	}

	public void SetDragging(bool dragging)
	{
		if( isLocked ) return;

		m_Dragging = dragging;
	}

	public void AwayOnQuest(UserSideQuest userSideQuest)
	{
		currentUserSideQuest = userSideQuest;
		stopUpdate = false;
		if(currentUserSideQuest != null) Unselect();
		SetAvailable(currentUserSideQuest == null);
	}

	public void SetAvailable(bool enable)
	{
		// Button
		isLocked = !enable;

		// Rarity
		m_CharacterPortrait.m_RarityImage.gameObject.SetActive(enable);
		m_CharacterPortrait.Desaturate(!enable);

		// Timer
		awayOnQuest.SetActive(!enable);
		timerText.gameObject.SetActive(!enable);
		powerArea.SetActive(enable && (m_Data == null || !m_Data.OverridePowerLevels));
	}

	private void UpdateTimeRemaining()
	{
		if (currentUserSideQuest == null) return;

		// The remaining time is clamped at zero. Reaching zero unlocks the panel once and stops
		// further updates.
		float _timeRemaining = Mathf.Max(0, currentUserSideQuest.endTS - DBTimeHelper.GetCurrentDBTimestamp());
		if (_timeRemaining > 0) timerText.text = TimeStringConverter.SecToString((int) _timeRemaining);
		else
		{
			timerText.text = ScriptLocalization.TXT_SCRIPTS_SideQuests_QuestDone;
			stopUpdate = true;
			SetAvailable(true);
		}
	}
	private void UpdatePower()
	{
		if(m_Character == null)
			return;

		m_Power = m_Character.displayPower;

		if(m_HeroPower != null)
			m_HeroPower.text = Mathf.RoundToInt(m_Power).ToString();
	}
	public void UpdatePetDisplay()
	{
		if(m_PetContainer != null && m_PetImage != null)
		{
			if(m_Character != null)
			{
				Pet pet = m_Character.activePet;
				if(pet != null)
				{
					m_PetContainer.SetActive(true);
					m_PetImage.SetSprite(pet.image);
				}
				else
				{
					m_PetContainer.SetActive(false);	
				}
			}
			else
			{
				m_PetContainer.SetActive(false);
			}
		}
	}
	public void ShowHeroInfoPopup()
	{
		m_InTouch = false;
		Character _char = m_Character;

		// Without an owned character, a template is built from the class ID so the info popup can
		// still open. A class ID of -1 or 0 opens nothing.
		if(_char == null && m_ClassID > 0)
		{
			GSCharacter staticInfo = GSCharacter.ByClassID(m_ClassID);
			_char = Character.FromCharacter(staticInfo);
		}	

		if(_char != null)
		{
			VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu) 
			{
				menu.Setup(_char);
			});
		}
	}
	// Tooltip
	public void MaxTooltip()
	{
		Tooltip.Get().OpenTooltip("MaxHeroLevel");
	}

	public void SetCharacterRestriction(CharacterRestriction r)
	{
		m_restriction = r;

		SetRestriction(r);
	}

	private void AssignInputActions()
	{
		if(m_InfoButton != null)
		{
			if(m_UnitSelectedAction != null)
			{
				// Items that use the hero picker don't need to 'onClick', so only assign a quick tooltip if the player doesn't have compatible heroes.
				if(m_Picker != null && IsItem() && m_Picker.CountValidHeroes() <= 0)
				{					
					// This opens the tooltip at binding time, not on click. No click listener is
					// attached in this case.
					Tooltip.Get().OpenTooltip("Item" + m_ItemID + "TT");
				}
				else
				{
					m_ClickAction = () =>
						{
							m_UnitSelectedAction(m_Character, m_Index);
						};
					m_InfoButton.onClick.RemoveAllListeners();
					m_InfoButton.onClick.AddListener(m_ClickAction);
				}
			}

			// m_DragAction is not cleared here when there is no drag callback. A value from an
			// earlier binding stays until locking clears it.
			if(m_UnitDragAction != null)
				m_DragAction = () => 
				{				
					m_UnitDragAction(m_Character, m_Index);
				};

			// Hold priority is the unit hold, then the item hold, then drag, so only one of them
			// is bound to onHold.
			if(m_UnitHoldAction != null)
			{
				m_HoldAction = () => {
					m_InTouch = false; m_UnitHoldAction(m_Character, m_Index);
				};
				m_InfoButton.onHold.RemoveAllListeners();
				m_InfoButton.onHold.AddListener(m_HoldAction);
			}			
			else if(m_ItemHoldAction != null)
			{
				m_HoldAction = () => {
					m_InTouch = false; 
					m_ItemHoldAction(GetItemID());
				};
				m_InfoButton.onHold.RemoveAllListeners();
				m_InfoButton.onHold.AddListener(m_HoldAction);
			}
			else if(m_UnitDragAction != null)
			{
				m_InfoButton.onHold.RemoveAllListeners();
				m_InfoButton.onHold.AddListener(m_DragAction);
			}
		}
	}

	public void SetBorrowButton(Action<CharacterRestriction, int> unitBorrowAction)
	{
		m_UnitBorrowAction = unitBorrowAction;
	}

	public void ButtonBorrow()
	{
		if(m_UnitBorrowAction != null)
			m_UnitBorrowAction(m_restriction, m_Index);
	}
}
