/*
 * Tooltip that toggles on each Initialize call; when opening it shows the given hero count and
 * switches between a red stuck message and a teal description depending on the dungeon manager's
 * IsStuck result, then starts its zoop animation.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ZoopAnimation))]
public class toolTip_DDHeroesAvailable : MonoBehaviour
{
	public	Text				m_TitleText;
	public	Text				m_HeroCountText;
	public	Text				m_DescriptionText;
	public	Text				m_StuckText;

	ZoopAnimation					m_Animation;
	bool							m_Init;

	void Awake()
	{
		if ( !m_Init )
		{
			this.gameObject.SetActive( false );
		}
	}

	void Init()
	{
		if ( m_Init )
		{
			return;
		}
		m_Init = true;

		m_Animation = GetComponent< ZoopAnimation >();
	}

	public void	Initialize( string heroCount )
	{
		Init();

		if ( this.gameObject.activeSelf )
		{
			Close();
		}
		else
		{
			m_HeroCountText.text = heroCount;

			if ( Singleton<DraftDungeonManager>.Instance.IsStuck() )
			{
				m_HeroCountText.color = ColorConstants.pvpTextRed;
				m_TitleText.color = ColorConstants.pvpTextRed;

				m_StuckText.gameObject.SetActive( true );
				m_DescriptionText.gameObject.SetActive( false );
			}
			else
			{
				m_HeroCountText.color = ColorConstants.textTeal;
				m_TitleText.color = ColorConstants.textTeal;

				m_StuckText.gameObject.SetActive( false );
				m_DescriptionText.gameObject.SetActive( true );
			}

			m_Animation.ZoopEvent( true );
		}
	}

	/// <summary>
	/// Skipped while an animation is running, so a click during opening or closing does not call
	/// ZoopEvent again.
	/// </summary>
	void Close()
	{
		if ( !m_Animation.IsZooping() )
		{
			m_Animation.ZoopEvent( false );
		}
	}

	void Update()
	{
		if ( Input.GetMouseButtonDown( 0 ) )
		{
			Close();
		}
	}
}
