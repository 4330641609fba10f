/*
 * Records, for each character in the scene, which action states have run and for how long, and
 * shows the selected character's record as text with one button per character. Each frame the
 * manager clears every state's active flag, finds all ActionStateHandler objects, and creates a
 * CharacterHistoryData for any new one. Each character then copies its active timers into its
 * list, and states left unflagged are closed for good.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class ActionHistoryManager : MonoBehaviour
{
	/////////////////////////////////////////////
	// Data

	static float LINE_HEIGHT = 15.75f;

	[System.Serializable]
	public partial class StateHistoryData
	{
		public StateHistoryData(int id, string name)
		{
			m_Active 	= true;
			m_Name 		= string.Empty;

			m_Id 		= id;
			m_Name 		= name;
		}

		public int GetId()
		{
			return m_Id;
		}

		public string GetName()
		{
			return m_Name;
		}
	}

	[System.Serializable]
	public partial class CharacterHistoryData
	{
		public CharacterHistoryData(ActionStateHandler actionStateHandler)
		{
			m_StateHistory 	= new List<StateHistoryData>();
			m_StateNames 	= new Dictionary<int, string>();

			m_Name 				= string.Empty;

			// The instance id is the key that the manager's Update matches handlers against, so
			// there is one record per handler object.
			m_Id 				= actionStateHandler.GetInstanceID();
			m_ActionStateHandler = actionStateHandler;

			m_Name 				= m_ActionStateHandler.gameObject.name;
			m_Animator 			= actionStateHandler.GetComponentInChildren<Animator>();

			List<string> states = GetStates(m_Animator);
			foreach(string state in states)
			{
				// Names are keyed by Animator.StringToHash so they can be looked up from a timer's
				// name hash; if two names share a hash, the first one is kept.
				int stateId = Animator.StringToHash(state);

				if(m_StateNames.ContainsKey(stateId))
					continue;

				m_StateNames.Add(stateId, state);
			}
		}

		//////////////////////////////////////////

		public void Update()
		{
			// Unity's == also reports a destroyed handler as null, so its record stays listed but
			// stops changing.
			if(m_ActionStateHandler == null)
				return;

			List<ActionStateHandler.StateEventTimer> timers = m_ActionStateHandler.GetActiveTimers();

			foreach(ActionStateHandler.StateEventTimer timer in timers)
			{
				if(!timer.Active)
					continue;

				StateHistoryData stateData = m_StateHistory.Find(x => x.GetId() == timer.m_NameHash);
				// Find returns the newest entry for the hash because rows are inserted at the
				// front. A closed entry is never reopened: returning to a state adds a fresh top
				// row, so the list reads newest first.
				if(stateData == null || stateData.m_InActive)
				{
					stateData = new StateHistoryData(timer.m_NameHash, GetStateName(timer));
					m_StateHistory.Insert(0, stateData);
				}

				stateData.m_Active 				= true;
				stateData.m_Timer 				= timer.m_ThisFrameTime;
				stateData.m_AnimationTimer 		= timer.m_ThisFrameAnimationTime;
				stateData.m_AnimationLength 	= timer.m_AnimationLength;
			}
		}

		public int GetId()
		{
			return m_Id;
		}

		public override string ToString()
		{ 
			string outputString = m_Name + "\n";

			foreach(StateHistoryData data in m_StateHistory)
			{
				outputString += " ";

				if(data.m_Active)
					outputString += "->";
				else
					outputString += "   ";

				// Each row shows an arrow for states running this frame, elapsed seconds,
				// animation seconds only when a length is known, frames, and the name; for
				// example, 1.5 s prints "S:1.50 ".
				string timer = string.Format("S:{0:0.00} ", data.m_Timer);
				timer = timer.PadRight(Mathf.Max(0, 8 - timer.Length));

				string timer2 = string.Empty;
				if(data.m_AnimationLength > 0.0f)
				{
					timer2 = string.Format("SA:{0:0.00} ", data.m_AnimationTimer);
					timer2 = timer2.PadRight(Mathf.Max(0, 8 - timer2.Length));
				}

				string frame = string.Format("F:{0:00} ", Core.Util.SecondsToFrames(data.m_Timer));
				frame = frame.PadRight(Mathf.Max(0, 8 - frame.Length));

				string name = string.Format("{0}", data.GetName());

				outputString = outputString + timer + timer2 + frame + name + "\n";
			}

			return outputString;
		}		

		public void SelectAction()
		{

		}

		private string GetStateName(ActionStateHandler.StateEventTimer timer)
		{
			// The animator's name is used when the hash is known, otherwise the timer's own name.
			if(m_StateNames.ContainsKey(timer.m_NameHash))
				return m_StateNames[timer.m_NameHash];
			else
				return timer.m_Name;
		}
	}

	/////////////////////////////////////////////
	// Methods

	public static ActionHistoryManager Get()
	{
		return s_Singleton;
	}

	public static List<string> GetStates( Animator animator )
	{
		List<string> stateNames = new List<string>();

		return stateNames;
	}

	//////////////////////////////////////////

	void Awake()
	{
		// Only the first manager to wake is the one Get returns.
		if(s_Singleton == null)
			s_Singleton = this;

		m_HistoryButton.onClick.AddListener(()=>
		{
			m_History[m_SelectedIndex].SelectAction();
		});
	}

	private void Update()
	{
		// Clearing first means only states with an active timer this frame get flagged again.
		foreach(CharacterHistoryData character in m_History)
		{
			foreach(StateHistoryData state in character.m_StateHistory)
			{
				state.m_Active = false;
			}
		}

		ActionStateHandler[] actionStateHandlers = FindObjectsOfType<ActionStateHandler>();
		for(int i = 0; i < actionStateHandlers.Length; i++)
		{
			ActionStateHandler actionStateHandler = actionStateHandlers[i];
			CharacterHistoryData character = m_History.Find(x => x.GetId() == actionStateHandler.GetInstanceID());
			if(character == null)
			{
				character = AddCharacter(actionStateHandler);
			}

			character.Update();
		}

		// Any state not refreshed this frame is closed, so a later return to that state starts a
		// new row.
		foreach(CharacterHistoryData character in m_History)
		{
			foreach(StateHistoryData state in character.m_StateHistory)
			{
				if(!state.m_Active)
					state.m_InActive = true;
			}
		}

		UpdateHistory();
	}

	//////////////////////////////////////////

	private CharacterHistoryData AddCharacter(ActionStateHandler actionStateHandler)
	{
		CharacterHistoryData character = new CharacterHistoryData(actionStateHandler);

		// Without a button template the character is still tracked but gets no button.
		if(m_CharacterButtonSample != null)
		{
			RectTransform parentRectTransform = m_CharacterButtonSample.parent.GetComponent<RectTransform>();
			parentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_CharacterButtonSample.rect.height * parentRectTransform.childCount);

			RectTransform characterButton = UnityEngine.Object.Instantiate(m_CharacterButtonSample);
			characterButton.gameObject.SetActive(true);
			
			characterButton.SetParent(parentRectTransform, false);
			// New buttons go first, so character i's button sits at childCount - (i + 2); with
			// three children, character 1 is child 0 and character 0 is child 1.
			characterButton.SetAsFirstSibling();

			characterButton.GetComponentInChildren<UnityEngine.UI.Text>().text = actionStateHandler.gameObject.name;

			// This is read before the Add below, so it equals the index the character gets in
			// m_History.
			int characterIndex = m_History.Count;

			characterButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(()=>
			{
				parentRectTransform.GetChild((parentRectTransform.childCount  - (m_SelectedIndex + 2))).GetComponent<UnityEngine.UI.Image>().color = Color.white;
				m_SelectedIndex = characterIndex;
				parentRectTransform.GetChild((parentRectTransform.childCount  - (m_SelectedIndex + 2))).GetComponent<UnityEngine.UI.Image>().color = Color.green;
			});

			// Clicking at once makes each newly found character the selected one.
			characterButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		}

		m_History.Add(character);
		return character;
	}

	private void UpdateHistory()
	{
		// Nothing is drawn when there is no text target or the selection does not point at a
		// record yet.
		if(m_HistoryText == null || m_History.Count <= m_SelectedIndex)
			return;

		m_HistoryText.text = m_History[m_SelectedIndex].ToString();

		// The height is one line per state plus the name line; for example, four states give 15.75
		// × 5 = 78.75.
		m_HistoryText.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, LINE_HEIGHT * (m_History[m_SelectedIndex].m_StateHistory.Count + 1.0f));
	}
}
