/*
 * Shows the current user's heroes, the 3D model of the selected hero and the gems its next
 * awakening level needs, and sends the awakening craft request. Initialize must run before Setup,
 * because SetSelected and the effects are parented under the locators it creates. Setup builds the
 * hero list, reselects the stored index and fills the gem panel; choosing a hero reruns
 * SetSelected and then SetUpGems. ButtonAwaken hides m_HiddenObjects and sends the request. A unit
 * update rebuilds the screen, spawns the awakening effects and starts a two-second countdown that
 * Update uses to show those objects again.
 */
using System;
using System.Collections.Generic;
using DB;
using Core;
using Core.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Menu_Awakening : GameMenu
{
	/// <summary>
	/// Raised from ButtonAwaken's response handler only on success, always with a count of 1 and
	/// the awakened unit.
	/// </summary>
	public delegate void heroesAwakened(int count, Character character);
	public static event heroesAwakened onHeroesAwakened;


	public ScrollBox m_HeroScrollBox;

	/// <summary>
	/// Parallel to m_GemIcons by slot: SetUpGems and HideEffects index m_GemFX and m_GemCountLabels
	/// with m_GemIcons positions, so these arrays need at least as many entries.
	/// </summary>
	public Text[] m_GemCountLabels = new Text[0];
	public SpriteSwapper[] m_GemIcons = new SpriteSwapper[0];
	public GameObject[] m_GemFX = new GameObject[0];

	public Button m_AwakenButton;

	public Text m_AwakenLevelText;
	public Image m_SkillIcon;
	public Text m_SkillText;

	public GameObject m_AwakeningFXPrefab;
	public GameObject m_AwakeningCharFXPrefab;
	public GameObject[] m_HiddenObjects = new GameObject[0];

	public GameObject m_AwakeningPanel;
	public GameObject m_MaxAwakeningPanel;

	public subMenu_AwakenStatsBonus m_AwakeningStats;

	public GameObject m_FXSkill;
	public GameObject m_FXBAwakeButton;

	public RectTransform m_RectAnchorSkillFX;

	/// <summary>
	/// Set by SetUpGems; true only when at least one gem slot is filled and every slot whose item
	/// was found has enough owned.
	/// </summary>
	bool m_CanAwaken = false;


	private Transform m_CameraLocator;
	private Transform m_HeroLocator;

	private GameObject m_AwakeningFX;
	private GameObject m_AwakeningCharFX;


	/// <summary>
	/// Position in this array equals each item's m_Index, which is how a click maps back to a hero.
	/// </summary>
	private listItem_Unit[] m_UnitListItems = new listItem_Unit[0];

	/// <summary>
	/// Negative means idle; UnitsUpdated sets it to 2 and Update counts it down to trigger the end
	/// of the awakening sequence.
	/// </summary>
	private float m_AwakenTimer = -1f;

	/// <summary>
	/// Kept across Setup calls, so a rebuild after a unit update reselects the same slot.
	/// </summary>
	private int m_SelectedIndex = 0;
	/// <summary>
	/// Item IDs of the gems shown, one per filled slot; UnitsUpdated reads them to place gem models
	/// on the effect.
	/// </summary>
	private int[] m_GemIDs = new int[0];

	// Cache only a certain number of characters at a time
	// Ideally 1 is the visible one, 2 additional to be preloaded/decached
	private const int MAX_LOADED_UNITS = 2;
	/// <summary>
	/// Class IDs in order of use, oldest first; SetSelected evicts the oldest before adding, so the
	/// list holds at most MAX_LOADED_UNITS entries.
	/// </summary>
	private List<int> m_LoadedUnits = new List<int>();
	
	/// <summary>
	/// Creates the camera and hero locator objects at fixed world positions and rotations.
	/// </summary>
	public void Initialize()
	{
		m_CameraLocator = new GameObject("AwakeningCameraLocator").transform;
		m_CameraLocator.transform.position = new Vector3(253,5033,-902);
		m_CameraLocator.transform.eulerAngles = new Vector3(0,56,0);
		
		m_HeroLocator = new GameObject("AwakeningHeroLocator").transform;
		m_HeroLocator.transform.position = new Vector3( 274, 5032, -887);
		m_HeroLocator.transform.eulerAngles = new Vector3(0,275,0);
	}

	void OnEnable()
	{
		// Paired with the removals in OnDisable so the handlers only run while the menu is active.
		ItemManager.OnItemsUpdate += ItemsUpdated;
		UnitManager.OnUnitsUpdate += UnitsUpdated;
	}

	public void Setup()
	{
		gameObject.SetActive(true);
		m_AwakeningStats.gameObject.SetActive(false);
		m_HeroScrollBox.Clear();
		int index = 0;
		// Sized to the unit count; slots follow the dictionary's enumeration order.
		m_UnitListItems = new listItem_Unit[BlitzHelper.currentUser.units.Count];
		foreach(Character unit in BlitzHelper.currentUser.units.Values)
		{
			listItem_Unit unitItem = listItem_Unit.Instantiate(unit, false, false, 0);
			unitItem.m_Index = index;
			// unitItem is declared inside the loop, so each closure captures its own list item.
			unitItem.GetComponent<ButtonBehaviour>().onClick.AddListener(()=> { ButtonUnitSelected(unitItem); });

			bool canAwaken = UnitCanAwaken(unit);
			// Heroes at level 3 or above never get the glow, even if they own the gems.
			if(unit.awakenedLevel >= 3)
			{
				canAwaken = false;
			}
			unitItem.ShowBorderFX(canAwaken);

			m_HeroScrollBox.AddItem(unitItem.GetComponent<RectTransform>());
			m_UnitListItems[index] = unitItem;
			index++;
		}

		// An out-of-range index returns early from SetSelected without touching the model.
		SetSelected(m_SelectedIndex);

		SetUpGems();

		StoryDB.DoTutorialStoryIfNotDone("Awakening");
	}

	/// <summary>
	/// Fills the gem panel for the selected hero's next level and decides whether the awaken button
	/// is enabled.
	/// </summary>
	void SetUpGems()
	{
		int unitID = m_UnitListItems[m_SelectedIndex].GetUnitInfo().unitID;
		Character unit = BlitzHelper.currentUser.units[unitID];

		// At level 3 or more only the panels are switched; gem widgets, button state and skill
		// text keep their previous values.
		if(unit.awakenedLevel > 2)
		{
			m_MaxAwakeningPanel.SetActive(true);
			m_AwakeningPanel.SetActive(false);
			return;
		}
		else
		{
			m_MaxAwakeningPanel.SetActive(false);
			m_AwakeningPanel.SetActive(true);
		}

		// Requirements are for the next level, e.g. a level 1 hero looks up the level 2 craft.
		int choosenAwakeningID = AwakenDB.GetAwakeningCraftingID(unit.classID, unit.awakenedLevel + 1);

		List<CraftingDB.cRequirement> gems = CraftingDB.GetCraftingRequirement(choosenAwakeningID);

		// Slots are capped by the icon count: 4 requirements and 3 icons show only the first 3.
		m_GemIDs = new int[Mathf.Min(gems.Count, m_GemIcons.Length)];

		// A missing item is skipped without clearing this flag; only an owned amount below the
		// requirement clears it.
		m_CanAwaken = m_GemIDs.Length > 0;

		for (int i = 0; i < m_GemIDs.Length; i++)
		{
			m_GemIDs[i] = gems[i].reqKey;
			GSItem item = ItemDB.GetItem(m_GemIDs[i]);

			if (item == null)
			{
				Debug.LogError("Menu_Awakening: Can't find item " + m_GemIDs[i]);
				m_GemIcons[i].gameObject.SetActive(false);
				m_GemFX[i].SetActive(false);
				m_GemCountLabels[i].gameObject.SetActive(false);
				continue;
			}
			
			string spritePath = ResourcePaths.PATH_ITEM_ICONS + item.img;
			m_GemIcons[i].SetSprite(spritePath, false);

			m_GemFX[i].SetActive(true);

			m_GemIcons[i].gameObject.SetActive(true);
			m_GemCountLabels[i].gameObject.SetActive(true);

			List<GSItemAttributes> attrib = ItemDB.GetItemAttributes(m_GemIDs[i]);
			if (attrib.Count > 0)
			{
				// Tint from the first attribute's three values scaled to 0..1, e.g. 255, 128, 0
				// gives (1, 0.5, 0); UnitsUpdated reuses this color for the gem model.
				m_GemIcons[i].GetComponent<Image>().color = new Color(attrib[0].val1 / 255f, attrib[0].val2 / 255f, attrib[0].val3 / 255f);
			}

			int amount = 0;

			// An item absent from the inventory counts as 0 owned.
			if (BlitzHelper.currentUser.items.ContainsKey(m_GemIDs[i]))
			{
				amount = BlitzHelper.currentUser.items[m_GemIDs[i]];
			}

			// Shows owned against required, e.g. "3 / 5", colored as out of resources when short.
			m_GemCountLabels[i].text = amount + " / " + gems[i].reqVal;
			if (amount < gems[i].reqVal)
			{
				m_GemCountLabels[i].GetComponent<Text>().color = ColorConstants.outOfResources;
				m_CanAwaken = false;
			}
			else
			{
				m_GemCountLabels[i].GetComponent<Text>().color = Color.white;
			}
		}

		// Hides slots beyond the requirement count.
		for (int i = m_GemIDs.Length; i < m_GemIcons.Length; i++)
		{
			m_GemIcons[i].gameObject.SetActive(false);
			m_GemFX[i].SetActive(false);
			m_GemCountLabels[i].gameObject.SetActive(false);
		}

		m_AwakenButton.interactable = m_CanAwaken;
		if(!m_CanAwaken)
		{
			HideEffects();
		}

		HideEffects();

		// Displays the level being worked toward, not the current one.
		m_AwakenLevelText.text = (unit.awakenedLevel + 1).ToString();

		Skill awakeningSkill = unit.nextAwakeningSkill;

		if(awakeningSkill == null)
		{
			m_SkillIcon.gameObject.SetActive(false);
			m_SkillText.gameObject.SetActive(false);
		}
		else
		{
			m_SkillIcon.gameObject.SetActive(true);
			m_SkillText.gameObject.SetActive(true);

			m_SkillIcon.sprite = ABM.Instance.loadAsset<Sprite>(awakeningSkill.img);
			// The prefix is "Upgrade" unless the skill is new at that level; the body uses the
			// override description when it is non-empty, otherwise the skill's own description.
			string label = "<color=#cccc00>" + ScriptLocalization.TXT_SCRIPTS_Awakening_Upgrade.ToUpper() + "</color>";
			string overrideText = AwakenDB.GetAwakenSkillDesc(unit.classID, unit.awakenedLevel+1);
			if(AwakenDB.AwakenSkillIsNew(unit.classID, unit.awakenedLevel+1))
			{
				label = "<color=#ffdd46>" + ScriptLocalization.TXT_SCRIPTS_Generic_New.ToUpper() + ":</color>";
			}
			if(String.IsNullOrEmpty(overrideText))
			{
				m_SkillText.text = label + awakeningSkill.localizedDescription;
			}
			else
			{
				m_SkillText.text = label + overrideText;
			}
		}
	}

	/// <summary>
	/// The item and unit handlers are always removed; the rest is skipped when VillageManager is
	/// gone.
	/// </summary>
	void OnDisable()
	{
		ItemManager.OnItemsUpdate -= ItemsUpdated;
		UnitManager.OnUnitsUpdate -= UnitsUpdated;

		if(VillageManager.Instance == null)
		{
			return;
		}

		VillageManager.Instance.m_assetHandler.SetSceneLightMapsToVillage();

		// Unloads every cached hero bundle and empties the list, so the next open starts with no
		// cache.
		foreach(int classID in m_LoadedUnits)
		{
			UnloadUnit(classID);
		}
		m_LoadedUnits.Clear();
	}

	/// <summary>
	/// Recomputes gem counts and button state whenever the inventory changes.
	/// </summary>
	void ItemsUpdated(Dictionary<int, int> newItems, string source)
	{
		SetUpGems();
	}

	/// <summary>
	/// Rebuilds the whole screen after a unit change and plays the awakening effects.
	/// </summary>
	void UnitsUpdated(Character[] newUnits, string source)
	{
		Setup();
		// Shown after Setup because SetSelected, run inside Setup, hides the stats panel.
		m_AwakeningStats.gameObject.SetActive(true);

		HideEffects();

		// Starts the two-second countdown that Update uses to restore hidden objects and play the
		// buff animation.
		m_AwakenTimer = 2;

		if(m_AwakeningFX != null)
		{
			Destroy(m_AwakeningFX);
		}
		m_AwakeningFX = GameObject.Instantiate(m_AwakeningFXPrefab);
		// Parents to the hero locator, where the model is (re)loaded; SetSelected clears it with the
		// model.
		m_AwakeningFX.transform.parent = m_HeroLocator;
		m_AwakeningFX.transform.localPosition = Vector3.zero;
		// Turns the effect to face the main camera.
		m_AwakeningFX.transform.rotation = Quaternion.LookRotation((-Camera.main.transform.forward),Vector3.up);

		// Slot i maps to a child named "Gem0" plus i+1, e.g. slot 0 uses "Gem01"; slots with no
		// locator, unknown item or missing prefab get no gem.
		for(int i = 0; i < m_GemIDs.Length; i++)
		{
			string gemName = "Gem0"+(i+1);
			var locator = Util.FindInTransformChildren(m_AwakeningFX.transform, gemName);
			if(locator == null)
			{
				continue;
			}
			
			GSItem item = ItemDB.GetItem(m_GemIDs[i]);

			if (item == null)
			{
				Debug.LogError("Menu_Awakening: Can't find item " + m_GemIDs[i]);
				continue;
			}

			string resourcePath = ResourcePaths.PATH_ITEM_PREFABS + item.img;

			GameObject goGem = Resources.Load<GameObject>(resourcePath);
			if(goGem == null)
			{
				continue;
			}

			GameObject newGem = GameObject.Instantiate(goGem);
			newGem.transform.parent = locator;
			newGem.transform.localPosition = Vector3.zero;
			newGem.transform.localRotation = Quaternion.identity;

			MeshRenderer rend = newGem.GetComponentInChildren<MeshRenderer>();
			if(rend != null)
			{
				// Gives the gem model the same tint as its UI icon.
				rend.material.SetColor("_AddColor", m_GemIcons[i].GetComponent<Image>().color);
			}
		}

		VillageEffects.Get().InstantiateEffect(VillageEffects.EffectType.FX_Magic_Awakening_Particles, m_HeroLocator.position, new Vector3(0.6164f, 0.38f, 0.702f), 5f);
		VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.rankUpSmall, m_RectAnchorSkillFX);

		SetLayer(m_AwakeningFX);
	}

	/// <summary>
	/// Does nothing when ABM has no instance or the class ID has no character record.
	/// </summary>
	private void UnloadUnit(int classID)
	{
		GSCharacter character = GSCharacter.ByClassID(classID);
		if (ABM.Instance != null && character != null)
		{
			ABM.Instance.unloadPrefabsAssetBundle(character.resourceName);
		}
	}

	/// <summary>
	/// Swaps the displayed model for the hero at index and updates the bundle cache.
	/// </summary>
	void SetSelected(int index)
	{
		m_AwakeningStats.gameObject.SetActive(false);
		if(index < 0 || index >= m_UnitListItems.Length)
		{
			return;
		}
		
		m_SelectedIndex = index;
		
		// Children are detached before Destroy, which Unity defers, so the old model and effect
		// are gone from the locator before the new model loads; reverse order keeps indices valid
		// while detaching.
		if(m_HeroLocator.childCount > 0)
		{
			for(int i = m_HeroLocator.childCount - 1; i >= 0; i--)
			{
				Transform child = m_HeroLocator.GetChild(i);
				child.SetParent(null);
				Destroy(child.gameObject);
			}
		}

		// Base scale 0.35, multiplied by 2.15 on screens wider than 4:3; e.g. 1920x1080 (aspect
		// 1.78) gives 0.7525.
		float scale = 0.35f;
		float aspect = (float)Screen.width / (float)Screen.height;
		if(aspect > 1.333f)
		{
			scale *= 2.15f;
		}

		int classID = m_UnitListItems[m_SelectedIndex].GetUnitInfo().classID;

		if(m_LoadedUnits.Count >= MAX_LOADED_UNITS)
		{
			UnloadUnit(m_LoadedUnits[0]);
			m_LoadedUnits.RemoveAt(0);
		}

		// Moves an already loaded class to the newest end instead of listing it twice.
		if(m_LoadedUnits.Contains(classID))
		{
			m_LoadedUnits.Remove(classID);
		}

		m_LoadedUnits.Add(classID);

		MenuModelLoader.Load3DModel(
			classID,
			m_HeroLocator,
			Vector3.zero,
			Quaternion.Euler(0,-30,0),
			scale,
			GetComponentInParent<Canvas>().worldCamera,
			gameObject,
			(go) => { }, // on char created
			true
			);
		
		// Resets the locator's rotation to the value set in Initialize.
		m_HeroLocator.transform.localEulerAngles = new Vector3(0,275,0);
	}
	
	public void ButtonUnitSelected(listItem_Unit unitListItem)
	{
		SetSelected(unitListItem.m_Index);

		SetUpGems();
	}
	
	public void ButtonCloseAwakeStats()
	{
		m_AwakeningStats.gameObject.SetActive(false);
	}

	/// <summary>
	/// The stats panel is filled before the request is sent. On failure the hidden objects come
	/// back at once; on success they stay hidden until Update's countdown restores them.
	/// </summary>
	public void ButtonAwaken()
	{
		int unitID = m_UnitListItems[m_SelectedIndex].GetUnitInfo().unitID;
		Character unit = BlitzHelper.currentUser.units[unitID];
		int choosenAwakeningID = AwakenDB.GetAwakeningCraftingID(unit.classID, unit.awakenedLevel + 1);

		m_AwakeningStats.SetStats(unit, true);

		foreach(GameObject go in m_HiddenObjects)
		{
			go.SetActive(false);
		}
		
		ServerManager.Instance.SendMSG_villageCraft(choosenAwakeningID, "awakening", unitID, (ServerObjects.ServerObj_Response respObj) =>
		                                            {
			if (respObj != null && respObj.success)
			{
				// Track Analytics
				TrackingEvent trackingEvent = new TrackingEvent("purchase_item");
				trackingEvent.Payload["action"] = "awaken";
				trackingEvent.Payload["hero"] = unit.id;
				trackingEvent.Payload["item_category"] = "awakening";
				trackingEvent.Payload["level"] = unit.level;
				trackingEvent.Payload["crowns_spent"] = 0;
				trackingEvent.Payload["coins_spent"] = 0;
				AnalyticsManager.Instance.AddEvent(trackingEvent);
				
				if (onHeroesAwakened != null)
				{
					onHeroesAwakened(1, unit);
				}
			}
			else
			{
				foreach(GameObject go in m_HiddenObjects)
				{
					go.SetActive(true);
				}
			}
		}, 1);
	}

	/// <summary>
	/// Totals requirements per gem ID before checking the inventory, e.g. two entries for one gem
	/// needing 2 and 3 count as 5.
	/// </summary>
	private bool UnitCanAwaken(Character unit)
	{
		int choosenAwakeningID = AwakenDB.GetAwakeningCraftingID(unit.classID, unit.awakenedLevel + 1);
		
		List<CraftingDB.cRequirement> gems = CraftingDB.GetCraftingRequirement(choosenAwakeningID);

		Dictionary<int, int> gemsRequired = new Dictionary<int, int>();
		
		foreach(CraftingDB.cRequirement req in gems)
		{
			if(!gemsRequired.ContainsKey(req.reqKey))
			{
				gemsRequired.Add(req.reqKey, req.reqVal);
			}
			else
			{
				gemsRequired[req.reqKey] += req.reqVal;
			}
		}

		if(BlitzHelper.currentUser.HasItems(gemsRequired))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Recursively moves the object and all its descendants to "character layer".
	/// </summary>
	private void SetLayer(GameObject obj)
	{
		obj.layer = LayerMask.NameToLayer("character layer");
		foreach(Transform t in obj.transform)
		{
			SetLayer(t.gameObject);
		}
	}

	private void HideEffects()
	{
		m_FXBAwakeButton.SetActive(false);
		m_FXSkill.SetActive(false);

		for(int i = 0; i < m_GemFX.Length; i++)
		{
			m_GemFX[i].SetActive(false);
		}
	}

	void Update()
	{
		// Runs once per countdown: the first frame at or below epsilon restores hidden objects,
		// sets the buff flag on the first Animator under the hero locator, and respawns the
		// character effect at a fixed position.
		if(m_AwakenTimer > Util.EPSILON)
		{
			m_AwakenTimer -= Time.deltaTime;
			if(m_AwakenTimer <= Util.EPSILON)
			{
				foreach(GameObject go in m_HiddenObjects)
				{
					go.SetActive(true);
				}

				Animator animator = m_HeroLocator.GetComponentInChildren<Animator>(); 
				if (animator != null)
				{
					animator.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
				}

				if(m_AwakeningCharFX != null)
				{
					Destroy(m_AwakeningCharFX);
				}
				m_AwakeningCharFX = GameObject.Instantiate(m_AwakeningCharFXPrefab);
				m_AwakeningCharFX.transform.position = new Vector3(16.18f, 5034, 24.93f);
				m_AwakeningCharFX.transform.rotation = Quaternion.LookRotation((-Camera.main.transform.forward),Vector3.up);
			}
		}
	}
}
