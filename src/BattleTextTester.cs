/*
 * Clones a sample button once per configured tester and places each clone under this object. Each
 * clone's label is the tester's text type. A click shows the tester's message through the battle
 * text manager, either as scrolling screen text at the screen centre or as world text at the
 * origin.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public partial class BattleTextTester: MonoBehaviour 
{
	[System.Serializable]
	public partial class TextTypeTester
	{
		public TextTypeTester()
		{
			m_TextType = "default";
			m_Text = "test";
		}
	}
	

	
	// Use this for initialization
	void Start () 
	{
		foreach(TextTypeTester tester in m_Testers)
		{
			Button newButton = Button.Instantiate( m_SampleButton );
			newButton.gameObject.SetActive( true );
			newButton.transform.SetParent( this.transform, false );
			Text buttonText = newButton.GetComponentInChildren<Text>();
			buttonText.text = tester.m_TextType;

			// These locals are what the click listeners below capture.
			string textMessage = tester.m_Text;
			string textType = tester.m_TextType;
			// An empty message falls back to the upper-cased type name, so type "default" shows
			// "DEFAULT".
			if( tester.m_Text.Length == 0 )
			{
				textMessage = textType.ToUpper();
			}

			if( tester.m_ScreenScrolling )
			{	
				newButton.onClick.AddListener(()=>BattleTextManager.StartScreenText(new Vector2(0.5f, 0.5f), textType, textMessage, 0));
			}
			else
			{	
				newButton.onClick.AddListener(()=>BattleTextManager.StartWorldText(Vector3.zero, textType, textMessage, 0, 0));
			}
		}
	}
}
