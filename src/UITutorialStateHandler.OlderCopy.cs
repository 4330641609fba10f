/*
 * Links a UI element to the tutorial state manager through its UITutorialType. When enabled, the
 * handler checks in, and during the intro tutorial it applies the manager's enabled, glow and
 * arrow state for that type. Outside the tutorial it only clears the overlays. OnDestroy checks it
 * out again.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public partial class UITutorialStateHandler : MonoBehaviour
{
	public UITutorialType MyUIType
	{
		get
		{
			return m_UIType;
		}
	}

	public static bool IsEnabled(GameObject gameObject)
	{
		UITutorialStateHandler handler = gameObject.GetComponent<UITutorialStateHandler>();
		if (handler == null)
		{
			// Objects without a handler are never restricted by the tutorial.
			return true;
		}
		return Singleton<UITutorialStateManager>.Instance.IsEnabled(handler.m_UIType);
	}

	public void SetUIType(UITutorialType uiType)
	{
		// Checking out before the type changes and back in afterwards reapplies the interactable,
		// glow and arrow state for the new type.
		CheckOut();
		m_UIType = uiType;
		CheckIn();
	}

	public void SetGlowing(bool glowing)
	{
		// The glow is created once, on first need, and afterwards only toggled.
		if (glowing && m_Glow == null)
		{
			m_Glow = UITutorialIndicator.CreateGlowIndicator(base.transform, m_IndicatorOffset, m_GlowThicknessAdjustment);
		}
		if (m_Glow != null)
		{
			m_Glow.SetActive(glowing);
		}
	}

	public void SetIndicated(bool indicated, string text = null)
	{
		if (indicated)
		{
			if (m_Indicator != null)
			{
				Object.Destroy(m_Indicator);
			}
			// The arrow is rebuilt each time so that new indicator text takes effect.
			m_Indicator = UITutorialIndicator.CreateArrowIndicator(base.transform, m_IndicatorOffset, text);
		}
		else if (m_Indicator != null)
		{
			Object.Destroy(m_Indicator);
		}
	}

	public void SetInteractableState(bool enabled)
	{
		// A level-unlock component can block enabling; the object is then left as it is.
		if (base.GetComponent<PlayerLevelUnlock>() != null && enabled && !base.GetComponent<PlayerLevelUnlock>().ShouldBeEnabled())
		{
			return;
		}
		bool isSeen = Singleton<UITutorialStateManager>.Instance.IsSeen(m_UIType);
		// Once the type has been seen, an object with a target button stays visible and only the
		// button's interactable state changes. Otherwise the whole object is shown or hidden.
		if (isSeen && m_TutorialTargetButton != null)
		{
			base.gameObject.SetActive(value: true);
			m_TutorialTargetButton.interactable = enabled;
		}
		else if (isSeen && m_TutorialTargetButton2 != null)
		{
			base.gameObject.SetActive(value: true);
			m_TutorialTargetButton2.interactable = enabled;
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
	}

	private void CheckIn()
	{
		if (Singleton<UITutorialStateManager>.Instance != null)
		{
			Singleton<UITutorialStateManager>.Instance.CheckIn(this);
		}
		// Outside the intro tutorial, the overlays are cleared and the interactable state is left
		// untouched.
		if (!IntroTutorialManager.isTutorial)
		{
			SetGlowing(glowing: false);
			SetIndicated(indicated: false);
			return;
		}
		SetInteractableState(Singleton<UITutorialStateManager>.Instance.IsEnabled(m_UIType));
		SetGlowing(Singleton<UITutorialStateManager>.Instance.IsGlowing(m_UIType));
		SetIndicated(Singleton<UITutorialStateManager>.Instance.IsIndicated(m_UIType), Singleton<UITutorialStateManager>.Instance.GetIndicationText(m_UIType));
	}

	private void CheckOut()
	{
		if (Singleton<UITutorialStateManager>.Instance != null)
		{
			Singleton<UITutorialStateManager>.Instance.CheckOut(this);
		}
	}

	private void OnEnable()
	{
		CheckIn();
	}

	private void OnDestroy()
	{
		CheckOut();
	}
}
