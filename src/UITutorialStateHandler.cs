/*
 * Binds a UI element to tutorial types and applies UITutorialStateManager state to it: visibility
 * or button interactability, desaturation, a glow and an arrow indicator. The types are its own
 * plus each nested handler's own type. It checks in with the manager on enable and checks out on
 * destroy. CheckIn pulls the current state, and outside the intro tutorial it only hides the glow
 * and arrow. Each frame, Update hides this handler's glow or arrow while a nested element that is
 * itself glowing or indicated is active in the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public partial class UITutorialStateHandler : MonoBehaviour
{
	public UITutorialType[] MyUITypes => m_UITypes;

	/// <summary>
	/// A GameObject without a handler counts as enabled.
	/// </summary>
	public static bool IsEnabled(GameObject gameObject)
	{
		UITutorialStateHandler handler = gameObject.GetComponent<UITutorialStateHandler>();
		if (handler == null)
		{
			return true;
		}
		return IsEnabled(handler);
	}

	/// <summary>
	/// True if any of the handler's types is enabled; an empty type list gives false, while a null
	/// handler gives true.
	/// </summary>
	public static bool IsEnabled(UITutorialStateHandler uiTutorialStateHandler)
	{
		if (uiTutorialStateHandler == null)
		{
			return true;
		}
		UITutorialType[] myUITypes = uiTutorialStateHandler.MyUITypes;
		for (int i = 0; i < myUITypes.Length; i++)
		{
			if (Singleton<UITutorialStateManager>.Instance.IsEnabled(myUITypes[i]))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Checks out before changing the type so the manager drops the old registration, then rebuilds
	/// the type list and checks back in to reapply state.
	/// </summary>
	public void SetUIType(UITutorialType uiType)
	{
		CheckOut();
		m_UIType = uiType;
		Initialize();
		CheckIn();
	}

	/// <summary>
	/// The glow is created lazily on the first true call and only toggled afterwards. If creation
	/// returns null, the next true call tries again.
	/// </summary>
	public void SetGlowing(bool glowing)
	{
		m_Glowing = glowing;
		if (glowing && m_Glow == null)
		{
			m_Glow = UITutorialIndicator.CreateGlowIndicator(base.transform, m_IndicatorOffset, m_GlowThicknessAdjustment);
		}
		if (m_Glow != null)
		{
			m_Glow.SetActive(glowing);
		}
	}

	/// <summary>
	/// text only takes effect when the arrow is first created; later calls just show or hide the
	/// existing arrow.
	/// </summary>
	public void SetIndicated(bool indicated, string text = null)
	{
		m_Indicated = indicated;
		if (indicated && m_Indicator == null)
		{
			m_Indicator = UITutorialIndicator.CreateArrowIndicator(base.transform, m_IndicatorOffset, text);
		}
		else if (indicated && m_Indicator != null)
		{
			m_Indicator.SetActive(value: true);
		}
		else if (m_Indicator != null)
		{
			m_Indicator.SetActive(value: false);
		}
	}

	public void SetInteractableState(bool enabled)
	{
		// A PlayerLevelUnlock that rejects enabling blocks the change entirely, leaving the
		// current state as it is.
		if (GetComponent<PlayerLevelUnlock>() != null && enabled && !GetComponent<PlayerLevelUnlock>().ShouldBeEnabled())
		{
			return;
		}
		bool anySeen = false;
		foreach (UITutorialType uiType in MyUITypes)
		{
			if (Singleton<UITutorialStateManager>.Instance.IsSeen(uiType))
			{
				anySeen = true;
				break;
			}
		}
		// Once any type has been seen, the element stays visible and only the first assigned
		// button, in the order below, has its interactability toggled; otherwise the whole object
		// is shown or hidden.
		if (anySeen && m_TutorialTargetButton != null)
		{
			base.gameObject.SetActive(value: true);
			m_TutorialTargetButton.interactable = enabled;
		}
		else if (anySeen && m_TutorialTargetButton2 != null)
		{
			base.gameObject.SetActive(value: true);
			m_TutorialTargetButton2.interactable = enabled;
		}
		else if (anySeen && m_TutorialTargetNestingButton != null)
		{
			base.gameObject.SetActive(value: true);
			m_TutorialTargetNestingButton.interactable = enabled;
		}
		else
		{
			base.gameObject.SetActive(enabled);
		}
		if (m_Desaturate)
		{
			UIDesaturater.SetDesaturated(base.gameObject, !enabled);
		}
	}

	/// <summary>
	/// Uses the same button priority as SetInteractableState.
	/// </summary>
	public void InvokeClickTargetButton()
	{
		if (m_TutorialTargetButton != null)
		{
			m_TutorialTargetButton.onClick.Invoke();
		}
		else if (m_TutorialTargetButton2 != null)
		{
			m_TutorialTargetButton2.onClick.Invoke();
		}
		else if (m_TutorialTargetNestingButton != null)
		{
			m_TutorialTargetNestingButton.OnTapped();
		}
	}

	private void CheckIn()
	{
		if (Singleton<UITutorialStateManager>.Instance != null)
		{
			Singleton<UITutorialStateManager>.Instance.CheckIn(this);
		}
		if (!IntroTutorialManager.isTutorial)
		{
			SetGlowing(glowing: false);
			SetIndicated(indicated: false);
			return;
		}
		bool anyEnabled = false;
		bool anyGlowing = false;
		bool anyIndicated = false;
		string text = null;
		// Types are checked in order, own type first, so the arrow text comes from the first
		// indicated type.
		foreach (UITutorialType uiType in MyUITypes)
		{
			if (!anyEnabled && Singleton<UITutorialStateManager>.Instance.IsEnabled(uiType))
			{
				anyEnabled = true;
			}
			if (!anyGlowing && Singleton<UITutorialStateManager>.Instance.IsGlowing(uiType))
			{
				anyGlowing = true;
			}
			if (!anyIndicated && Singleton<UITutorialStateManager>.Instance.IsIndicated(uiType))
			{
				anyIndicated = true;
				text = Singleton<UITutorialStateManager>.Instance.GetIndicationText(uiType);
			}
		}
		SetInteractableState(anyEnabled);
		SetGlowing(anyGlowing);
		SetIndicated(anyIndicated, text);
	}

	private void CheckOut()
	{
		if (Singleton<UITutorialStateManager>.Instance != null)
		{
			Singleton<UITutorialStateManager>.Instance.CheckOut(this);
		}
	}

	/// <summary>
	/// Slot 0 holds this handler's type; each nested handler contributes only its own type, not its
	/// nested list.
	/// </summary>
	private void Initialize()
	{
		m_UITypes = new UITutorialType[m_NestedHandlers.Length + 1];
		m_UITypes[0] = m_UIType;
		for (int i = 0; i < m_NestedHandlers.Length; i++)
		{
			m_UITypes[i + 1] = m_NestedHandlers[i].m_UIType;
		}
	}

	/// <summary>
	/// Awake runs before OnEnable, so the type list is ready when CheckIn first reads it.
	/// </summary>
	private void Awake()
	{
		Initialize();
	}

	private void OnEnable()
	{
		CheckIn();
	}

	private void OnDestroy()
	{
		CheckOut();
	}

	private void Update()
	{
		// If several nested handlers match, the last one in the array decides the visibility for
		// this frame.
		for (int i = 0; i < m_NestedHandlers.Length; i++)
		{
			if (m_Glowing && m_Glow != null && Singleton<UITutorialStateManager>.Instance.IsGlowing(m_NestedHandlers[i].m_UIType))
			{
				m_Glow.SetActive(!m_NestedHandlers[i].gameObject.activeInHierarchy);
			}
			if (m_Indicated && m_Indicator != null && Singleton<UITutorialStateManager>.Instance.IsIndicated(m_NestedHandlers[i].m_UIType))
			{
				m_Indicator.SetActive(!m_NestedHandlers[i].gameObject.activeInHierarchy);
			}
		}
	}
}
