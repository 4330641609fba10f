/*
 * Toggles a tooltip that shows the hero count string it is given. A call while it is visible
 * closes it; otherwise it sets the count text, picks its colours and opens.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class toolTip_DDHeroesAvailable : MonoBehaviour
{
	#region MonoBehavorious methods
	private void Awake()
	{
		if (!m_Init)
			this.gameObject.SetActive(false);
	}

	private void Init()
	{
		if (m_Init)
			return;
		m_Init = true;

		m_Animation = GetComponent<ZoopAnimation>();
	}
	#endregion

	public void Initialize(string heroCount)
	{
		Init();

		if (gameObject.activeSelf)
		{
			Close();
		}
		else
		{
			m_HeroCountText.text = heroCount;

			bool stuck = DraftDungeonManager.Instance.IsStuck();

			// When the manager reports being stuck, the count and title turn red and the stuck
			// message replaces the description; otherwise both are teal and the description shows.
			if (stuck)
			{
				m_HeroCountText.color = ColorConstants.pvpTextRed;
				m_TitleText.color = ColorConstants.pvpTextRed;
				m_StuckText.gameObject.SetActive(true);
				m_DescriptionText.gameObject.SetActive(false);
			}
			else
			{
				m_HeroCountText.color = ColorConstants.textTeal;
				m_TitleText.color = ColorConstants.textTeal;
				m_StuckText.gameObject.SetActive(false);
				m_DescriptionText.gameObject.SetActive(true);
			}

			// Start the open animation.
			m_Animation.ZoopEvent(true);
		}
	}

	private void Close()
	{
		// A close request during a running animation is ignored; any left click in Update makes
		// one.
		if (!m_Animation.IsZooping())
		{
			m_Animation.ZoopEvent(false);
		}
	}

	// Closes on mouse click.
	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			Close();
		}
	}
}
