/*
 * Runs a Unity test scene in which characters are spawned into tester slots chosen from dropdowns,
 * then arranged in formations from the rail movement settings, so that action prefabs can be
 * played from a main tester onto a recipient. Start attaches every UI listener and restores
 * earlier choices from PlayerPrefs. Setting a dropdown value there fires its listener, so
 * SwitchCharacters and LoadEnvironment run during start-up. m_Testers is the shared state: the
 * first half of the slots (rounded up) are allies and the rest are opponents. Update locks the UI
 * and replays looped skills, and LateUpdate keeps the overhead panels on their characters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ActionTestManager : MonoBehaviour
{
	/// <summary>
	/// One selectable character entry. The entries in m_Characters hold only prefabs. The clones
	/// stored in m_Testers also carry the spawned instance in m_ActiveCharacter.
	/// </summary>
	[System.Serializable]
	public class TestCharacter : System.IComparable
	{
		public string m_Name;
		public GameObject m_CharacterPrefab;
		public ACOverride m_OverridePrefab;
		public ActionController[] m_ActionPrefabs;
		public GameObject m_ActiveCharacter;

		public TestCharacter() 
		{
			m_Name = string.Empty;
			m_ActionPrefabs = new ActionController[0];
		}

		/// <summary>
		/// Copies the prefab references but not m_Name, which stays empty from the constructor. The
		/// action array is shared by reference, not duplicated. m_ActiveCharacter stays null until
		/// SwitchCharacters fills it.
		/// </summary>
		public TestCharacter Clone()
		{
			TestCharacter clone = new TestCharacter();
			clone.m_CharacterPrefab = m_CharacterPrefab;
			clone.m_OverridePrefab = m_OverridePrefab;
			clone.m_ActionPrefabs = m_ActionPrefabs;
			return clone;
		}

		/// <summary>
		/// A null own name sorts after everything. A null other, or another with a null name, sorts
		/// after this one. Otherwise names compare as strings, so "Ann" against "Bob" gives a
		/// negative result. A non-TestCharacter argument fails the cast with InvalidCastException.
		/// </summary>
		public int CompareTo(object obj)
		{
			TestCharacter other = (TestCharacter)obj;

			if(m_Name == null)
			{ 
				return 1;
			}

			if((other == null) || (other.m_Name == null))
			{
				return -1;
			}

			return m_Name.CompareTo(other.m_Name);
		}
	}

	/// <summary>
	/// One entry of the status dropdown. PlayStatus maps dropdown value n to m_Statuses[n - 1] and
	/// treats value 0 as "end status".
	/// </summary>
	[System.Serializable]
	public class TestStatus
	{
		public string m_Name;
		public Material m_Material;
		public GameObject[] m_FXPrefabs;

		public TestStatus() 
		{
			m_Name = string.Empty;
			m_FXPrefabs = new GameObject[0];
		}
	}

	/// <summary>
	/// PlayerPrefs keys. CHAR_KEY and OVERRIDE_TESTER_KEY get the tester index appended, for
	/// example "SelectedChar2" for slot 2.
	/// </summary>
	private static string MAP_KEY 							= "MapFormation";
	private static string FORMATION_KEY 					= "SelectedFormation";
	private static string CHAR_KEY 							= "SelectedChar";
	private static string MAIN_TESTER_KEY 					= "MainTester";
	private static string RECIPIENT_TESTER_KEY 				= "RecipientTester";
	private static string OVERRIDE_TESTER_KEY 				= "OverrideTester";
    private static string AUDIO_KEY                         = "Audio";
    private static string VOLUME_KEY                        = "Volume";

	/// <summary>
	/// Set by the first instance to run Awake; later instances never replace it.
	/// </summary>
	private static ActionTestManager s_Singleton;

    /// <summary>
    /// Environment dropdown value i loads m_Environments[i - 1]; value 0 shows
    /// m_DefaultEnvironment.
    /// </summary>
    [SerializeField] protected TestEnvironment[] m_Environments;
	[SerializeField] protected Dropdown m_EnvironmentDropdown;
	[SerializeField] protected GameObject m_DefaultEnvironment;
	/// <summary>
	/// Character dropdown value c spawns m_Characters[c - 1]; value 0 leaves the slot empty.
	/// </summary>
	[SerializeField] protected TestCharacter[] m_Characters;
	/// <summary>
	/// One dropdown per tester slot. Its length sizes m_Testers and m_StatusIDs. The selector
	/// toggles, death buttons and overhead panels are indexed by the same slot index.
	/// </summary>
	[SerializeField] protected Dropdown[] m_CharacterDropdowns;
    [SerializeField] protected Dropdown m_AudioDropdown;
    [SerializeField] protected Slider m_VolumeBar;
    [SerializeField] protected InputField m_Volume;
    [SerializeField] protected Dropdown m_MapDropdown;
	[SerializeField] protected Toggle m_BossToggle;	
	[SerializeField] protected Toggle[] m_MainTesterSelector;
	[SerializeField] protected Toggle[] m_RecipientTesterSelector;
	[SerializeField] protected Toggle[] m_OverrideTesterSelector;
	[SerializeField] protected Transform m_ControllerParent;
	[SerializeField] protected Transform m_PlayerCharacterParent;
	[SerializeField] protected Transform m_OpponentCharacterParent;
	[SerializeField] protected Button[] m_SkillButtons;
	[SerializeField] protected RectTransform m_TriggerSection;
	[SerializeField] protected Button m_TriggerButtonDefault;
	[SerializeField] protected Dropdown m_StatusDropdown;
	[SerializeField] protected TestStatus[] m_Statuses;
	[SerializeField] protected Transform m_StatusParent;
	[SerializeField] protected Button m_ApplyButton;
	[SerializeField] protected Button m_PulseButton;
	[SerializeField] protected Button m_EndButton;
	[SerializeField] protected Toggle m_OverrideToggle;
	[SerializeField] protected Toggle m_LoopToggle;
	[SerializeField] protected Toggle m_AutoStartToggle;
	[SerializeField] protected RectTransform[] m_OverheadPanels;
	[SerializeField] protected Button[] m_DeathButtons;
	
	/// <summary>
	/// A null entry means the slot is empty; every method checks this before touching
	/// m_ActiveCharacter.
	/// </summary>
	protected TestCharacter[] m_Testers;
	/// <summary>
	/// Count of filled ally and opponent slots. These pick the formation size and the first
	/// placement index in UpdateCharacterPositions.
	/// </summary>
	protected int m_ActiveAllyTesterCount;
	protected int m_ActiveOpponentTesterCount;
	/// <summary>
	/// Live action instance. While it is non-null, skills and character switches are blocked unless
	/// looping is on.
	/// </summary>
	protected ActionController m_CurrentAction;
	/// <summary>
	/// The last prefab requested through PlaySkill, replayed by Update when looping.
	/// SwitchCharacters clears it so a loop never replays against a changed cast.
	/// </summary>
	protected ActionController m_CurrentActionPrefab;
	protected RailManager m_CurrentEnvironment;
	protected RailMovementSettings2 m_RailMovementSettings;
	protected int m_MapID;
	/// <summary>
	/// Parallel to the map dropdown options: option x selects map ID m_MapIDs[x], and option 0 maps
	/// to -1.
	/// </summary>
	protected List<int> m_MapIDs = new List<int>();
	protected int m_MainTesterIndex;
	protected int m_RecipientTesterIndex;
	/// <summary>
	/// Per slot, the ID returned by StatusEffects.ApplyEffect. PlayStatus(0) and PulseStatus pass
	/// it back.
	/// </summary>
	protected int[] m_StatusIDs;

	public static ActionTestManager Get() { return s_Singleton; }
	public ActionController GetCurrentAction() { return m_CurrentAction; }

	public void SelectCharacterPrefab(string characterName)
	{
		foreach(TestCharacter character in m_Characters)
		{
			if(characterName.Contains(character.m_CharacterPrefab.name) == true)
			{
			}
		}
	}

	/// <summary>
	/// Only the first instance registers; a second ActionTestManager leaves s_Singleton pointing at
	/// the first.
	/// </summary>
	private void Awake()
	{
		if(s_Singleton == null)
		{
			s_Singleton = this;
		}
	}
	
	/// <summary>
	/// Order matters here. m_Testers must exist before the character dropdown values are set,
	/// because their listeners write into it. The character dropdowns are filled before the main
	/// tester selectors run, because SelectMainTester reads the dropdown value to build the skill
	/// buttons.
	/// </summary>
	private void Start()
	{
		m_RailMovementSettings = RailManager.LoadRailMovementSettings();

		m_Testers = new TestCharacter[m_CharacterDropdowns.Length];
		m_StatusIDs = new int[m_CharacterDropdowns.Length];
		
        if(m_AudioDropdown != null)
        {
            m_AudioDropdown.options.Clear();
            // The dropdown index is cast straight to GroundType, and only the first two enum
            // values are listed as options.
            m_AudioDropdown.onValueChanged.AddListener((int index) => { Singleton<AudioManager>.Instance.SetGroundType((AudioManager.GroundType)index); });
            for(int i = 0; i < 2; ++i)
            {
                m_AudioDropdown.options.Add(new Dropdown.OptionData(((AudioManager.GroundType)i).ToString()));
            }

            m_Volume.onEndEdit.AddListener((string value) => { ChangeVolume(float.Parse(value)); });
            m_VolumeBar.onValueChanged.AddListener((float value) => { ChangeVolume(value); });

            m_AudioDropdown.value = PlayerPrefs.GetInt(AUDIO_KEY, 0);
            // ChangeVolume writes the slider, whose listener calls ChangeVolume again with the
            // same clamped value. That second write equals the current value, so the recursion
            // stops there.
            ChangeVolume(PlayerPrefs.GetFloat(VOLUME_KEY, 0.5f));
        }

		for(int dropdownIndex = 0; dropdownIndex < m_CharacterDropdowns.Length; ++dropdownIndex)
		{
			// Copies the loop variable so each lambda captures its own slot index rather than the
			// final loop value.
			int testerIndex = dropdownIndex;
			m_CharacterDropdowns[testerIndex].onValueChanged.AddListener((int characterIndex) => { SwitchCharacters(testerIndex, characterIndex); } );
			for(int charIndex = 0; charIndex < m_Characters.Length; ++charIndex)
			{
				m_CharacterDropdowns[testerIndex].options.Add(new Dropdown.OptionData(m_Characters[charIndex].m_Name));
			}

			int prev = PlayerPrefs.GetInt(CHAR_KEY + testerIndex, 0);
			Debug.Log("loading previously selected " + prev);
			// This fires SwitchCharacters only when the stored index differs from the dropdown's
			// current value, so a stored 0 spawns nothing.
			m_CharacterDropdowns[testerIndex].value = prev;
		}

		int mainTester = PlayerPrefs.GetInt(MAIN_TESTER_KEY, 0);
		for(int selectorIndex = 0; selectorIndex < m_MainTesterSelector.Length; ++selectorIndex)
		{
			int testerIndex = selectorIndex;
			m_MainTesterSelector[testerIndex].isOn = (testerIndex == mainTester);
			
			// Setting isOn above happens before the listener is attached, so SelectMainTester is
			// called directly to colour each dropdown and build the triggers. Attaching the
			// listener afterwards keeps this initial pass from running twice.
			SelectMainTester(m_MainTesterSelector[testerIndex].isOn, testerIndex);
			m_MainTesterSelector[testerIndex].onValueChanged.AddListener((bool selected) => { SelectMainTester(selected, testerIndex); } );
		}
		
		// Defaults to the first opponent slot. With 5 dropdowns, GetAllyCount is 3, so slot 3
		// becomes the recipient.
		int recipientTester = PlayerPrefs.GetInt(RECIPIENT_TESTER_KEY, GetAllyCount());
		for(int selectorIndex = 0; selectorIndex < m_RecipientTesterSelector.Length; ++selectorIndex)
		{
			int testerIndex = selectorIndex;
			m_RecipientTesterSelector[testerIndex].isOn = (testerIndex == recipientTester);
			SelectRecipientTester(m_RecipientTesterSelector[testerIndex].isOn, testerIndex);
			m_RecipientTesterSelector[testerIndex].onValueChanged.AddListener((bool selected) => { SelectRecipientTester(selected, testerIndex); } );
		}

		for(int testerIndex = 0; testerIndex < m_OverrideTesterSelector.Length; ++testerIndex)
		{
			// A per-slot key built from the base key and the slot index. Each toggle only mirrors
			// its state to PlayerPrefs; PlaySkill reads isOn directly.
			string prefKey = Core.Str.Build(OVERRIDE_TESTER_KEY, "" + testerIndex);
			m_OverrideTesterSelector[testerIndex].isOn = PlayerPrefs.GetInt(prefKey, 0) == 1;
			m_OverrideTesterSelector[testerIndex].onValueChanged.AddListener((bool selected) => { PlayerPrefs.SetInt(prefKey, (selected == false) ? 0 : 1); });
		}
		
		for(int buttonIndex = 0; buttonIndex < m_DeathButtons.Length; ++buttonIndex)
		{
			int index = buttonIndex;
			m_DeathButtons[index].onClick.AddListener(() => { SetDeath(index); } );
		}

		// Option 0 is "Default" with map ID -1. A repeated map ID keeps its first entry only, and
		// a map without a name is labelled "Map <id>", so names and m_MapIDs stay index-aligned.
		List<string> mapNames = new List<string>();
		mapNames.Add("Default");
		m_MapIDs.Add(-1);
		foreach(RailMovementSettings2.MapSettings map in m_RailMovementSettings.m_MapSpecificSettings)
		{
			if(m_MapIDs.Contains(map.m_MapID) == false)
			{
				if(Core.Str.IsEmpty(map.m_Name) == true)
				{
					mapNames.Add("Map " + map.m_MapID);
				}
				else
				{
					mapNames.Add(map.m_Name);
				}
				m_MapIDs.Add(map.m_MapID);
			}
		}
		m_MapDropdown.ClearOptions();
		m_MapDropdown.AddOptions(mapNames);
		m_MapDropdown.onValueChanged.AddListener((int x) => 
		{ 
			m_MapID = m_MapIDs[x]; 
			UpdateCharacterPositions();
			PlayerPrefs.SetInt(FORMATION_KEY, x);
		});
		// If the stored index is 0 the listener does not fire. The direct UpdateCharacterPositions
		// call below therefore still places the camera and characters.
		m_MapDropdown.value = PlayerPrefs.GetInt(FORMATION_KEY, 0);
		m_BossToggle.onValueChanged.AddListener((bool x) => { UpdateCharacterPositions(); });
		UpdateCharacterPositions();

		// Apply passes the selected dropdown value. End passes 0, which PlayStatus treats as
		// removing the current status.
		m_ApplyButton.onClick.AddListener(() => { PlayStatus(m_StatusDropdown.value); });
		m_PulseButton.onClick.AddListener(() => { PulseStatus(); });
		m_EndButton.onClick.AddListener(() => { PlayStatus(0); });
		for(int statusIndex = 0; statusIndex < m_Statuses.Length; ++statusIndex)
		{
			m_StatusDropdown.options.Add(new Dropdown.OptionData(m_Statuses[statusIndex].m_Name));
		}
		

		// Option 0 is "Default"; option i names m_Environments[i - 1], matching the offset in
		// LoadEnvironment.
		List<string> mapPrefabNames = new List<string>();
		mapPrefabNames.Add("Default");
		foreach(TestEnvironment environment in m_Environments)
		{
			mapPrefabNames.Add(environment.m_MapPrefabName);
		}
		m_EnvironmentDropdown.ClearOptions();
		m_EnvironmentDropdown.AddOptions(mapPrefabNames);
		m_EnvironmentDropdown.onValueChanged.AddListener(LoadEnvironment);
		m_EnvironmentDropdown.value = PlayerPrefs.GetInt(MAP_KEY, 0);

		Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.TEST);
	}
	
	private void Update()
	{
		if(m_CurrentAction != null && m_CurrentAction.character != null)
		{
			foreach (TimeScaleFX fx in FindObjectsOfType<TimeScaleFX>())
			{
			}
		}
		
		// Replays the remembered prefab once the previous action instance reads as null, giving a
		// continuous loop.
		if(m_LoopToggle.isOn && m_CurrentAction == null && m_CurrentActionPrefab != null)
		{
			PlaySkill(m_CurrentActionPrefab);
		}

		// Disable selectables while action is happening.
		for(int testerIndex = 0; testerIndex < m_SkillButtons.Length; ++testerIndex)
		{
			// Skill buttons stay usable during an action only when looping, where PlaySkill just
			// swaps the remembered prefab.
			m_SkillButtons[testerIndex].interactable = (m_CurrentAction == null) || m_LoopToggle.isOn;
		}
		for(int testerIndex = 0; testerIndex < m_CharacterDropdowns.Length; ++testerIndex)
		{
			m_CharacterDropdowns[testerIndex].interactable = (m_CurrentAction == null) || m_LoopToggle.isOn;
		}
	}

	/// <summary>
	/// Runs after the frame's movement so each panel follows its character. Panels of empty slots
	/// are hidden, and a panel whose top parent has no Canvas is left untouched.
	/// </summary>
	private void LateUpdate()
	{
		for(int index = 0; index < m_Testers.Length; ++index)
		{
			if((m_Testers[index] == null) || (m_Testers[index].m_ActiveCharacter == null))
			{
				m_OverheadPanels[index].gameObject.SetActive(false);
			}
			else
			{
				Canvas canvas = Core.Util.GetComponentInHighestParent<Canvas>(m_OverheadPanels[index].transform);
				if(canvas == null)
				{
					continue;
				}

				m_OverheadPanels[index].gameObject.SetActive(true);
				// Takes the character's fixed overhead point in world space and projects it onto
				// the panel's canvas to get the panel position.
				Vector3 worldPos = m_Testers[index].m_ActiveCharacter.GetComponent<BattleChar>().GetFixedOverheadPoint(0f);
				Vector3 screenPos = Core.Util.ProjectOntoCanvas(worldPos, canvas, 0f);
				m_OverheadPanels[index].transform.position = screenPos;
			}
		}
	}

	/// <summary>
	/// Persists the choice first, then removes the previously spawned environment before showing
	/// the default or a new one.
	/// </summary>
	private void LoadEnvironment(int index)
	{
		PlayerPrefs.SetInt(MAP_KEY, index);
		if(m_CurrentEnvironment != null)
		{
			Destroy(m_CurrentEnvironment.gameObject);
		}
		if(index == 0)
		{
			m_DefaultEnvironment.SetActive(true);
			return;
		}

		m_DefaultEnvironment.SetActive(false);
		// Dropdown index minus one, because option 0 is the default environment.
		GameObject prefab = TestEnvironment.LoadPrefab(m_Environments[index - 1].m_MapBundlePath, m_Environments[index - 1].m_MapPrefabName);
		if(prefab == null)
		{
			// A failed load falls back to the default environment, so the scene always keeps one.
			m_DefaultEnvironment.SetActive(true);
			return;
		}
		m_CurrentEnvironment = GameObject.Instantiate<GameObject>(prefab).GetComponent<RailManager>();
		// The RailManager component is disabled; only its rails are read for alignment.
		m_CurrentEnvironment.enabled = false;

		// This make the new one align with the default one
		Transform railStart = m_CurrentEnvironment.m_PlayerRail.GetSegments()[0].mWaypoints[0].transform;
		// Rotates the root so that the first waypoint of the player rail takes the default
		// environment's rotation. Then it moves the root by the default position minus that
		// waypoint's world position, read after the rotation.
		m_CurrentEnvironment.transform.rotation = m_DefaultEnvironment.transform.rotation * Quaternion.Inverse(railStart.rotation);
		m_CurrentEnvironment.transform.position = m_DefaultEnvironment.transform.position - railStart.position;
	}

	/// <summary>
	/// Moves the camera to the map and boss offsets, given in the player parent's local space, then
	/// places each side into the formation sized to its filled-slot count.
	/// </summary>
	private void UpdateCharacterPositions()
	{
		CameraOrientation2 camProperties = m_RailMovementSettings.FindCameraOrientation(m_MapID, m_BossToggle.isOn);
		Vector3 camPos = m_PlayerCharacterParent.transform.localToWorldMatrix.MultiplyPoint(camProperties.m_CameraPositionOffset);
		Vector3 camLook = m_PlayerCharacterParent.transform.localToWorldMatrix.MultiplyPoint(camProperties.m_CameraLookPointOffset);
		CameraMovementController.Instance().StartTransition(new Core.SimpleTransform(	camPos,
																						Quaternion.LookRotation(camLook - camPos, Vector3.up)));
		CameraMovementController.Get().BlendFOV(camProperties.m_FieldOfView);

		if (m_ActiveAllyTesterCount > 0)
		{
			Formation2 formation = m_RailMovementSettings.FindFormation(m_MapID, true, m_BossToggle.isOn, m_ActiveAllyTesterCount);
			// Placements are handed out from the highest index down. With 3 allies, the first
			// filled slot gets placement 2, then 1, then 0. Empty slots are skipped without using
			// a placement.
			int placementIndex = m_ActiveAllyTesterCount - 1;
			for (int index = 0; index < GetAllyCount(); ++index)
			{
				if (m_Testers[index] == null)
				{
					continue;
				}
				// When the formation is too small, for example 2 placements for 3 allies, the
				// first character parks at world height 100 and an error is logged. The index
				// still decrements so the others fit.
				if (placementIndex >= formation.GetPlacementCount())
				{
					m_Testers[index].m_ActiveCharacter.transform.position = new Vector3(0f, 100f, 0f);
					Debug.LogError("ActionTestManager.UpdateCharacterPositions: Cannot fit " + m_Testers[index].m_CharacterPrefab.name + " into the formation " + formation.name + " as it only supports " + formation.GetPlacementCount() + " placements.");
					--placementIndex;
				}
				else
				{
					LocalTransform placement = formation.GetPlacement(placementIndex);
					m_Testers[index].m_ActiveCharacter.transform.localPosition = placement.mPosition;
					m_Testers[index].m_ActiveCharacter.transform.localRotation = placement.mRotation;
					// Each placed character moves to first sibling, so the one processed last ends
					// up first under the parent.
					m_Testers[index].m_ActiveCharacter.transform.SetAsFirstSibling();
					--placementIndex;
				}
			}
		}
		
		if (m_ActiveOpponentTesterCount > 0)
		{
			Formation2 formation = m_RailMovementSettings.FindFormation(m_MapID, false, m_BossToggle.isOn, m_ActiveOpponentTesterCount);
			int placementIndex = m_ActiveOpponentTesterCount - 1;
			// Opponent slots start at GetAllyCount and take the opponent formation in the same
			// downward order.
			for (int index = GetAllyCount(); index < m_Testers.Length; ++index)
			{
				if (m_Testers[index] == null)
				{
					continue;
				}
				if (placementIndex >= formation.GetPlacementCount())
				{
					m_Testers[index].m_ActiveCharacter.transform.position = new Vector3(0f, 100f, 0f);
					Debug.LogError("ActionTestManager.UpdateCharacterPositions: Cannot fit " + m_Testers[index].m_CharacterPrefab.name + " into the formation " + formation.name + " as it only supports " + formation.GetPlacementCount() + " placements.");
					--placementIndex;
				}
				else
				{
					LocalTransform placement = formation.GetPlacement(placementIndex);
					m_Testers[index].m_ActiveCharacter.transform.localPosition = placement.mPosition;
					m_Testers[index].m_ActiveCharacter.transform.localRotation = placement.mRotation;
					m_Testers[index].m_ActiveCharacter.transform.SetAsFirstSibling();
					--placementIndex;
				}
			}
		}
	}

	private void GetHit(int index)
	{
		if(m_Testers[index] == null)
		{
			return;
		}
		Animator animatorController = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<Animator>(); 
		if(animatorController == null)
		{
			return;
		}
		animatorController.SetTrigger( BattleChar.ANIMATOR_TRIGGER_GETHIT );
	}
	
	/// <summary>
	/// Toggles death for one slot. The button label is changed to the action its next press will
	/// take. The method does nothing without a BattleChar, its animator, or a Text on the button.
	/// </summary>
	private void SetDeath(int index)
	{
		if(m_Testers[index] == null)
		{
			return;
		}
		BattleChar battleCharacter = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<BattleChar>();
		DeathEffects2 deathEffects = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<DeathEffects2>();
		Text deathButtonText = m_DeathButtons[index].GetComponentInChildren<Text>();
		if(battleCharacter == null || battleCharacter.GetAnimator() == null || deathButtonText == null)
		{
			return;
		}

		// The search includes inactive children, so a handler on a disabled object is still found.
		KoschaDeathHandler koschaDeathHandler = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<KoschaDeathHandler>(true);
		if(koschaDeathHandler != null)
		{ 
			// When the second-stage animator is already dead, the press revives. Otherwise the
			// label reads "revive" only if the handler reported IsDead before this press, and the
			// character is then marked dead and hit.
			if(koschaDeathHandler.m_SecondStageAnimator.GetBool( BattleChar.ANIMATOR_BOOL_DEAD ))
			{
				koschaDeathHandler.UndoDeath();
				deathButtonText.text = "kill";
			}
			else
			{
				if(koschaDeathHandler.IsDead() == true)
				{
					deathButtonText.text = "revive";
				}
				else
				{
					deathButtonText.text = "kill";
				}

				battleCharacter.SetAnimatorDead(true);
				battleCharacter.TriggerAnimatorHit();
			}
		}
		else if(deathEffects != null)
		{ 
			// Without the multi-stage handler, death toggles in a single step: alive goes to dead
			// with "revive", and dead goes back with "kill".
			if(deathEffects.IsDead())
			{ 
				deathEffects.UndoDeath();
				deathButtonText.text = "kill";
			}
			else
			{
				deathButtonText.text = "revive";
				battleCharacter.SetAnimatorDead( true );
				battleCharacter.TriggerAnimatorHit();
			}
		}
	}

	/// <summary>
	/// Colour code shared with SelectMainTester: red for recipient, green for main, yellow for
	/// both, white for neither. A deselected recipient falls back to green if it is still the main
	/// tester.
	/// </summary>
	private void SelectRecipientTester(bool selected, int testerIndex)
	{
		if(selected == true)
		{
			m_RecipientTesterIndex = testerIndex;
			m_CharacterDropdowns[testerIndex].targetGraphic.color = (m_RecipientTesterIndex == m_MainTesterIndex) ? Color.yellow : Color.red;
			PlayerPrefs.SetInt(RECIPIENT_TESTER_KEY, testerIndex);
		}
		else
		{
			if(testerIndex == m_MainTesterIndex)
			{
				m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.green;
			}
			else
			{
				m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.white;
			}
		}
	}

	private void SelectMainTester(bool selected, int testerIndex)
	{
		if(selected == true)
		{
			m_MainTesterIndex = testerIndex;
			m_CharacterDropdowns[testerIndex].targetGraphic.color = (m_MainTesterIndex == m_RecipientTesterIndex) ? Color.yellow : Color.green;
			// The dropdown value minus one is the m_Characters index. An empty slot gives -1,
			// which labels every skill button "No Skill".
			SetupSkillButtons(m_CharacterDropdowns[testerIndex].value - 1);
			PlayerPrefs.SetInt(MAIN_TESTER_KEY, testerIndex);

			if(m_Testers[testerIndex] != null && m_Testers[testerIndex].m_ActiveCharacter != null)
			{
				m_Testers[testerIndex].m_ActiveCharacter.GetComponentInChildren<Animator>().SetTrigger("select");
			}
		}
		else
		{
			if(m_Testers[testerIndex] != null && m_Testers[testerIndex].m_ActiveCharacter != null)
			{
				// The deselected character gets the "passiveGetHit" trigger, and the newly
				// selected one gets "select".
				m_Testers[testerIndex].m_ActiveCharacter.GetComponentInChildren<Animator>().SetTrigger("passiveGetHit");
			}
			if(testerIndex == m_RecipientTesterIndex)
			{
				m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.red;
			}
			else
			{
				m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.white;
			}
		}
		// Rebuilds the trigger buttons for whichever slot m_MainTesterIndex points to after this
		// change.
		SetupTriggers();
	}

	/// <summary>
	/// Replaces the character in one slot. The old instance is removed and the counts drop before
	/// the new one is counted, so the counts always equal the filled slots.
	/// </summary>
	private void SwitchCharacters(int testerIndex, int characterIndex)
	{
		if(m_CurrentAction != null)
		{
			Debug.LogError("ActionTester.SwitchCharacters: Cannot switch characters mid action.");
			return;
		}
		if(m_Testers[testerIndex] != null)
		{
			if(testerIndex < GetAllyCount())
			{
				--m_ActiveAllyTesterCount;
			}
			else
			{
				--m_ActiveOpponentTesterCount;
			}
			Destroy(m_Testers[testerIndex].m_ActiveCharacter);
			m_Testers[testerIndex] = null;
		}

		// Looping is turned off and the remembered prefab cleared, so Update does not replay a
		// skill for a changed cast.
		m_LoopToggle.isOn = false;
		m_CurrentActionPrefab = null;
		// The raw dropdown value is stored; the decrement below turns it into an m_Characters
		// index, where 0 means an empty slot.
		PlayerPrefs.SetInt(CHAR_KEY + testerIndex, characterIndex);
		--characterIndex;
		if(characterIndex < 0)
		{
			UpdateCharacterPositions();
			return;
		}

		// A missing prefab leaves the slot empty and skips repositioning.
		if(m_Characters[characterIndex].m_CharacterPrefab == null)
		{
			return;
		}

		m_Testers[testerIndex] = m_Characters[characterIndex].Clone();
		m_Testers[testerIndex].m_ActiveCharacter = GameObject.Instantiate(m_Characters[characterIndex].m_CharacterPrefab);
		if(testerIndex < GetAllyCount())
		{
			++m_ActiveAllyTesterCount;
			m_Testers[testerIndex].m_ActiveCharacter.transform.SetParent(m_PlayerCharacterParent);
		}
		else
		{ 
			++m_ActiveOpponentTesterCount;
			m_Testers[testerIndex].m_ActiveCharacter.transform.SetParent(m_OpponentCharacterParent);
			// Opponents go under the opponent parent and are flipped to face the allies.
			m_Testers[testerIndex].m_ActiveCharacter.GetComponent<BattleChar>().flip();
		}

		if(testerIndex == m_MainTesterIndex)
		{
			// Only the main tester's slot refreshes the trigger and skill buttons; other slots
			// leave them as they are.
			m_Testers[testerIndex].m_ActiveCharacter.GetComponentInChildren<Animator>().SetTrigger("select");
			SetupTriggers();
			SetupSkillButtons(characterIndex);
		}

		UpdateCharacterPositions();
	}
	
	private void SetupTriggers()
	{
		if(m_Testers[m_MainTesterIndex] == null)
		{
			return;
		}
		// The count is read once because Destroy takes effect only at end of frame; each child
		// is therefore reached by its own index.
		int oldTriggerCount = m_TriggerSection.childCount;
		for(int i = 0; i < oldTriggerCount; ++i)
		{
			Destroy(m_TriggerSection.GetChild(i).gameObject);
		}

		Animator animator = m_Testers[m_MainTesterIndex].m_ActiveCharacter.GetComponentInChildren<Animator>();
		int numTriggersFound = 0;
		// Each Trigger parameter gets a button laid out left to right. With three triggers and a
		// 100-wide button they sit at x 0, 100 and 200, and the section grows to 300.
		for(int parameterIndex = 0; parameterIndex < animator.parameters.Length; ++parameterIndex)
		{
			if(animator.parameters[parameterIndex].type == AnimatorControllerParameterType.Trigger)
			{
				Button trigger = Instantiate(m_TriggerButtonDefault);
				trigger.gameObject.SetActive(true);
				int parameterIndex_ = parameterIndex;
				// The lambda captures the animator and index, so the name is looked up when the
				// button is clicked.
				trigger.onClick.AddListener(() => { PlayTrigger(animator.parameters[parameterIndex_].name); } );
				trigger.GetComponentInChildren<Text>().text = animator.parameters[parameterIndex].name;
				RectTransform triggerTransform = trigger.GetComponent<RectTransform>();
				triggerTransform.SetParent(m_TriggerSection, false);
				triggerTransform.anchoredPosition = new Vector3(numTriggersFound * triggerTransform.sizeDelta.x, 0f, 0f);
				++numTriggersFound;

				m_TriggerSection.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_TriggerButtonDefault.GetComponent<RectTransform>().sizeDelta.x * numTriggersFound);
			}
		}
	}

	/// <summary>
	/// Clears every skill button's listeners, then binds button i to action prefab i of the
	/// character. Buttons beyond the character's array, or with a negative index, read "No Skill".
	/// </summary>
	private void SetupSkillButtons(int characterIndex)
	{
		for(int skillIndex = 0; skillIndex < m_SkillButtons.Length; ++skillIndex)
		{ 
			Text skillText = m_SkillButtons[skillIndex].GetComponentInChildren<Text>();
			m_SkillButtons[skillIndex].onClick.RemoveAllListeners();
			if((characterIndex >= 0) && (skillIndex < m_Characters[characterIndex].m_ActionPrefabs.Length))
			{
				if(m_Characters[characterIndex].m_ActionPrefabs[skillIndex] != null)
				{
					ActionController actionPrefab = m_Characters[characterIndex].m_ActionPrefabs[skillIndex];
					m_SkillButtons[skillIndex].onClick.AddListener( () => { PlaySkill(actionPrefab); } );
					skillText.text = actionPrefab.name;
				}
				else
				{
					// A null entry leaves that button without a listener and with its previous
					// label.
					Debug.LogError("Character has " + m_Characters[characterIndex].m_ActionPrefabs.Length + " ActionPrefabs, but one of it is null (" + skillIndex + ")");
				}
			}
			else
			{
				skillText.text = "No Skill";
			}
		}
	}

	private void PlayTrigger(string name)
	{
		if(m_Testers[m_MainTesterIndex] == null)
		{
			return;
		}
		Animator animator = m_Testers[m_MainTesterIndex].m_ActiveCharacter.GetComponentInChildren<Animator>();
		animator.SetTrigger(name);
	}

	/// <summary>
	/// Value 0 ends the status on the main tester; any other value applies m_Statuses[value - 1].
	/// </summary>
	private void PlayStatus(int statusIndex)
	{
		if(m_Testers[m_MainTesterIndex] == null)
		{
			return;
		}

		if(statusIndex == 0)
		{
			for(int child = 0; child < m_StatusParent.childCount; ++child)
			{
				// Only effects spawned at the main tester's position, within EPSILON, are
				// destroyed. Effects belonging to other testers stay.
				if(Vector3.Distance(m_Testers[m_MainTesterIndex].m_ActiveCharacter.transform.position, m_StatusParent.GetChild(child).position) < Core.Util.EPSILON)
				{
					Destroy(m_StatusParent.GetChild(child).gameObject);
				}
			}
			StatusEffects.EndEffect(m_Testers[m_MainTesterIndex].m_ActiveCharacter, m_StatusIDs[m_MainTesterIndex]);
			return;
		}
		statusIndex--;

		if(m_Statuses[statusIndex].m_Material != null)
		{
			// The returned ID is kept per slot for ending or pulsing. A status without a material
			// keeps the earlier ID.
			m_StatusIDs[m_MainTesterIndex] = StatusEffects.ApplyEffect(m_Testers[m_MainTesterIndex].m_ActiveCharacter, m_Statuses[statusIndex].m_Material);
		}

		
		for(int fxIndex = 0; fxIndex < m_Statuses[statusIndex].m_FXPrefabs.Length; ++fxIndex)
		{
			if(m_Statuses[statusIndex].m_FXPrefabs[fxIndex] == null)
			{
				continue;
			}
			GameObject fx = GameObject.Instantiate<GameObject>(m_Statuses[statusIndex].m_FXPrefabs[fxIndex], m_Testers[m_MainTesterIndex].m_ActiveCharacter.transform.position, m_Testers[m_MainTesterIndex].m_ActiveCharacter.transform.rotation);
			fx.transform.SetParent(m_StatusParent);
		}
	}

	/// <summary>
	/// Pulses the effect whose ID was stored for the main tester's slot.
	/// </summary>
	private void PulseStatus()
	{
		if(m_Testers[m_MainTesterIndex] == null)
		{
			return;
		}
		
		StatusEffects.PulseEffect(m_Testers[m_MainTesterIndex].m_ActiveCharacter, m_StatusIDs[m_MainTesterIndex]);
	}

	/// <summary>
	/// The prefab is remembered before the checks, so a request made during a loop becomes the next
	/// one replayed. An instance spawns only when no action is running and both the main and
	/// recipient slots are filled.
	/// </summary>
	private void PlaySkill(ActionController actionPrefab)
	{
		m_CurrentActionPrefab = actionPrefab;
		if(m_CurrentAction != null)
		{
			return;
		}
		if(m_Testers[m_MainTesterIndex] == null || m_Testers[m_RecipientTesterIndex] == null)
		{
			return;
		}

		m_CurrentAction = GameObject.Instantiate(actionPrefab);
		m_CurrentAction.character = m_Testers[m_MainTesterIndex].m_ActiveCharacter;
		m_CurrentAction.transform.SetParent(m_ControllerParent);
		AddTargetsToCurrentAction();
		ActionController controller = m_CurrentAction;
		// Overrides chain in slot order. Each selected slot with an override prefab attaches its
		// override to the current controller. If that override is an AdditionalAttackOverride, its
		// inner controller takes the next slot's override; otherwise the chain stops.
		if(m_OverrideToggle.isOn)
		{
			for(int testerIndex = 0; testerIndex < m_Testers.Length; ++testerIndex)
			{
				if(m_OverrideTesterSelector[testerIndex].isOn && m_Testers[testerIndex] != null && m_Testers[testerIndex].m_OverridePrefab != null)
				{
                    controller.acOverride = Instantiate(m_Testers[testerIndex].m_OverridePrefab);
					controller.acOverride.transform.SetParent(m_ControllerParent);
					controller.acOverride.setAC(m_CurrentAction);
					controller.acOverride.character = m_Testers[testerIndex].m_ActiveCharacter;

					if (controller.acOverride.overrideActionController != null)
					{
						controller.acOverride.overrideActionController.targetChars = controller.targetChars;
					}

					AdditionalAttackOverride additionalAttackOverride = controller.acOverride as AdditionalAttackOverride;
					controller = (additionalAttackOverride != null) ? additionalAttackOverride.overrideActionController : null;

					if(controller == null)
                    {
						break;
					}
                }
			}
		}
		// With auto start off, the instance is left inactive.
		m_CurrentAction.gameObject.SetActive(m_AutoStartToggle.isOn);
	}
	
	/// <summary>
	/// The recipient is always target 0. For group actions, or for random multi-projectile actions,
	/// the other filled slots on the recipient's side follow in slot order. With 5 slots and
	/// recipient 4, slot 3 is added if it is filled.
	/// </summary>
	private void AddTargetsToCurrentAction()
	{
		if(m_CurrentAction.projectileSettings.Length > 0 && m_CurrentAction.addons.getHitAddons.Length != m_CurrentAction.projectileSettings.Length)
		{
			Debug.LogWarning("ActionTestManager.AddTargetsToCurrentAction: The number of hits does not equal the number of projectiles. This is not wrong but it's weird.");
		}

		m_CurrentAction.targetChars.Clear();
		m_CurrentAction.targetChars.Add(m_Testers[m_RecipientTesterIndex].m_ActiveCharacter);
		if(m_CurrentAction.actionSetup.individualTargetActions == false || m_CurrentAction.actionSetup.multipleRandomProjectileTargets == true)
		{
			if (m_RecipientTesterIndex < GetAllyCount())
			{
				for (int index = 0; index < GetAllyCount(); ++index)
				{
					if(index != m_RecipientTesterIndex && m_Testers[index] != null && m_Testers[index].m_ActiveCharacter != null)
					{
						m_CurrentAction.targetChars.Add(m_Testers[index].m_ActiveCharacter);
					}
				}
			}
			else
			{
				int count = m_Testers.Length - GetAllyCount();
				for (int index = 0; index < count; ++index)
				{
					int reciprocalIndex = index + GetAllyCount();
					if(reciprocalIndex != m_RecipientTesterIndex && m_Testers[reciprocalIndex] != null && m_Testers[reciprocalIndex].m_ActiveCharacter != null)
					{
						m_CurrentAction.targetChars.Add(m_Testers[reciprocalIndex].m_ActiveCharacter);
					}
				}
			}
		}

		if(m_CurrentAction.actionSetup.multipleRandomProjectileTargets == true)
		{
			if(m_CurrentAction.projectileSettings.Length > 0)
			{
				// The first projectile always hits the recipient. Each later one picks a random
				// index from 0 to Count - 1, since the integer Random.Range excludes its maximum.
				m_CurrentAction.projectileSettings[0].targetIndex = 0;
				for(int projIndex = 1; projIndex < m_CurrentAction.projectileSettings.Length; ++projIndex)
				{
					m_CurrentAction.projectileSettings[projIndex].targetIndex = Random.Range(0, m_CurrentAction.targetChars.Count);
				}
			}
			else
			{
				Debug.LogError(Core.Str.Build("ActionTestManager.AddTargetsToCurrentAction: Action controller \"", m_CurrentAction.name, "\" is set as a multiple random projectile action but it has not projectiles."));
			}
		}
	}

    /// <summary>
    /// The unclamped value is saved, but the clamped one goes to the text field, the slider and the
    /// main camera's AudioSource. Typing 1.7 stores 1.7 and applies 1.
    /// </summary>
    private void ChangeVolume(float value)
    {
        PlayerPrefs.SetFloat(VOLUME_KEY, value);
        value = Mathf.Clamp01(value);
        m_Volume.text = value.ToString();
        m_VolumeBar.value = value;
        Camera.main.GetComponent<AudioSource>().volume = value;
    }

	/// <summary>
	/// Ceiling of half the slot count: 5 slots give 3 allies and 2 opponents, and 4 slots give 2
	/// and 2. Slots below this index are allies.
	/// </summary>
	private int GetAllyCount()
	{
		return Mathf.CeilToInt(m_Testers.Length / 2f);
	}
}
