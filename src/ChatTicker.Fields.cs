using System;
using UnityEngine;
using UnityEngine.UI;

// The guild chat ticker's scene references and state: two message slots that scroll one over the
// other, the refresh timer and the transition.
public partial class ChatTicker
{
	// One message slot of the ticker: its sender, rank and text, and the ellipsis shown when the text
	// runs past its box.
	[Serializable]
	public class TickerChatObject
	{
		public RectTransform m_Object;
		public CanvasGroup m_Fader;
		public Text m_Name;
		public Text m_Rank;
		public Text m_Message;
		public RectTransform m_MessageContainer;
		public GameObject m_Elipse;
	}

	public RectTransform m_Container;
	public TickerChatObject m_ChatObject1;
	public TickerChatObject m_ChatObject2;
	// The scroll from one message to the next, in seconds.
	public float speed;

	private bool m_ScrollChat;
	private bool m_Started;
	private bool m_FinishedScrolling;
	private bool m_WaitForMessage;
	private bool m_FrameDeffered;
	private bool m_GuildState;
	private float m_TransitionTimer;
	private float m_UpdateTimer;
	private float m_UpdateBenchmark;
	private Vector2 m_MainChatObjEnd;
	private Vector2 m_SecondChatObjStart;
}
