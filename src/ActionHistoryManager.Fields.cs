using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The developer's view of what each character's animator did: for each character, the states it
// went through (newest first) with their timings; the buttons to pick a character and the text the
// chosen history is written to.
public partial class ActionHistoryManager
{
	public partial class StateHistoryData
	{
		public bool m_Active;
		public bool m_InActive;
		public float m_Timer;
		public float m_AnimationTimer;
		public float m_AnimationLength;

		private int m_Id;
		private string m_Name;
	}

	public partial class CharacterHistoryData
	{
		public List<StateHistoryData> m_StateHistory;

		private int m_Id;
		private string m_Name;
		private ActionStateHandler m_ActionStateHandler;
		private Animator m_Animator;
		private Dictionary<int, string> m_StateNames;
	}

	private static ActionHistoryManager s_Singleton;

	public RectTransform m_CharacterButtonSample;
	public Button m_HistoryButton;
	public Text m_HistoryText;

	private List<CharacterHistoryData> m_History = new List<CharacterHistoryData>();
	private int m_SelectedIndex;
}
