using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An animation script that enables/disables an image, and then uses scale to animate the image fading in/out.
/// Also fades a sibling UITintable component, which allows you to make easy opacity transitions.
/// </summary>
[DisallowMultipleComponent]
public partial class ZoopAnimation : MonoBehaviour
{
  private static readonly float ZOOP_DURATION = 0.15f;
  private static readonly float ZOOP_SCALE = 0.95f;
  private static readonly AnimationCurve DEFAULT_CURVE_IN = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.88f, 1.7f), new Keyframe(1f, 1f));
  private static readonly AnimationCurve DEFAULT_CURVE_OUT = AnimationCurve.Linear(0f, 0f, 1f, 1f);

  /// <summary>
  /// Immediately ends any zoop currently running on the given gameObject.
  /// </summary>
  public static void StopZooping(GameObject gameObject)
  {
    if (gameObject == null)
    {
      return;
    }

    ZoopAnimation zoopAnimation = gameObject.GetComponent<ZoopAnimation>();

    if (zoopAnimation == null)
    {
      return;
    }

    zoopAnimation.EndCurrentZoop();
  }

  /// <summary>
  /// Begins a zoop to either SetActive(true) to the given GameObject.
  /// </summary>
  public static void StartZoop(GameObject gameObject, bool active, Action onComplete = null)
  {
    if (gameObject == null)
    {
      return;
    }

    ZoopAnimation zoopAnimation = gameObject.GetComponent<ZoopAnimation>();

    if (zoopAnimation == null)
    {
      // Without the component the callback runs before the activity change, not after.
      if (onComplete != null)
      {
        onComplete();
      }

      gameObject.SetActive(active);
      return;
    }

    zoopAnimation.m_OnComplete = onComplete;
    zoopAnimation.ZoopEvent(active);
  }

  /// <summary>
  /// Beings a zoop on the given GameObject, toggling its activity state.
  /// </summary>
  public static void ToggleZoop(GameObject gameObject)
  {
    if (gameObject == null)
    {
      return;
    }

    ZoopAnimation zoopAnimation = gameObject.GetComponent<ZoopAnimation>();

    if (zoopAnimation == null)
    {
      gameObject.SetActive(!gameObject.activeSelf);
      return;
    }

    zoopAnimation.ToggleZoopEvent();
  }

  /// <summary>
  /// Beings a zoop on the given GameObject, even if it's already the given activity state.
  /// </summary>
  public static void ForceZoop(GameObject gameObject, bool active, Action onComplete = null)
  {
    // Unlike StartZoop, a null gameObject is not guarded here.
    ZoopAnimation zoopAnimation = gameObject.GetComponent<ZoopAnimation>();

    if (zoopAnimation == null)
    {
      if (onComplete != null)
      {
        onComplete();
      }

      gameObject.SetActive(active);
      return;
    }

    zoopAnimation.m_OnComplete = onComplete;
    zoopAnimation.ForcedZoopEvent(active);
  }

  /// <summary>
  /// Determines if the given GameObject or one of its ancestors is currently Zooping.
  /// </summary>
  public static bool CheckForZoop(GameObject gameObject)
  {
    ZoopAnimation[] zoops = gameObject.GetComponentsInParent<ZoopAnimation>();

    foreach (ZoopAnimation zoop in zoops)
    {
      if (zoop.IsZooping())
      {
        return true;
      }
    }

    return false;
  }

  public bool IsZooping()
  {
    return m_IsZooping;
  }

  public void ToggleZoopEvent()
  {
    bool newActive = !gameObject.activeSelf;
    ZoopEvent(newActive);
  }

  public void ForcedZoopEvent(bool active)
  {
    ZoopEvent(active, true);
  }

  public void ZoopEvent(bool active)
  {
    ZoopEvent(active, false);
  }

  public void ZoopEvent(bool active, bool forceReAnimate)
  {
    ZoopEvent(active, ZOOP_DURATION, ZOOP_SCALE, active ? DEFAULT_CURVE_IN : DEFAULT_CURVE_OUT, forceReAnimate);
  }

  public void ZoopEvent(bool active, float zoopDuration, float zoopScale, AnimationCurve curve, bool forceReAnimate)
  {
    // A repeat request for the state already being animated toward is ignored; a non-forced
    // request for the state the object is already in is ignored too, so no fade runs and any
    // stored callback fires at once.
    if ((m_IsZooping && m_ActiveAfterZoop == active) ||
       (!forceReAnimate && !m_IsZooping && gameObject.activeSelf == active))
    {
      if (!m_IsZooping && m_OnComplete != null)
      {
        Action onComplete = m_OnComplete;
        m_OnComplete = null;
        onComplete();
      }

      return;
    }

    // Ending the running zoop first snaps scale and alpha back and drops its callback unfired,
    // since it counts as interrupted.
    EndCurrentZoop();

    UIButtonBloop.StopBlooping(gameObject);
    BloopAnimation.StopBlooping(gameObject);

    if (m_Fade == null && GetComponent<RectTransform>() != null)
    {
      m_Fade = gameObject.GetComponent<UITintable>();

      if (m_Fade == null)
      {
        m_Fade = gameObject.AddComponent<UITintable>();
      }
    }

    if (m_ScaleTarget == null)
    {
      m_ScaleTarget = transform;
    }

    // The object must be active for Update to run, including while zooping out; it is deactivated
    // only when the zoop ends.
    gameObject.SetActive(true);

    m_ActiveAfterZoop = active;
    m_IsZooping = true;
    m_ZoopTimer = 0f;
    // The duration always comes from ZOOP_DURATION, so the zoopDuration argument has no effect.
    m_ZoopDuration = ZOOP_DURATION;
    m_ZoopCurve = curve;

    if (active)
    {
      // Zooping in grows from zoopScale toward the stored resting scale; with the default curve's
      // 1.7 key at 0.88, progress overshoots, so 0.95 to 1 peaks near 1.035 before settling.
      m_OriginScale = Vector3.one * zoopScale;
      m_DestinationScale = m_LocalScale;

      if (m_Fade != null)
      {
        m_Fade.SetAlpha(0f);
        m_Fade.StartFadeIn(m_ZoopDuration);
      }
    }
    else
    {
      m_OriginScale = m_LocalScale;
      m_DestinationScale = Vector3.one * zoopScale;

      if (m_Fade != null)
      {
        m_Fade.SetAlpha(1f);
        m_Fade.StartFadeOut(m_ZoopDuration);
      }
    }
  }

  private void Update()
  {
    if (m_IsZooping)
    {
      // Core.Util.SPF30 is a delta cap, to prevent massive deltas on lag spikes
      m_ZoopTimer += Mathf.Min(Time.unscaledDeltaTime, Core.Util.SPF30);

      // The end is handled before the last frame is drawn, and the zoop still writes its final
      // lerped scale after EndCurrentZoop resets it, so the last frame's scale comes from the
      // curve at progress 1.
      if (m_ZoopTimer > m_ZoopDuration)
      {
        EndCurrentZoop(false);
      }

      float progress = Mathf.Clamp01(m_ZoopTimer / m_ZoopDuration);

      if (m_ZoopCurve != null)
      {
        progress = m_ZoopCurve.Evaluate(progress);
      }

      Vector3 scale = Vector3.LerpUnclamped(m_OriginScale, m_DestinationScale, progress);

      if (m_LockXScale)
      {
        scale.x = m_LocalScale.x;
      }

      if (m_LockYScale)
      {
        scale.y = m_LocalScale.y;
      }

      m_ScaleTarget.localScale = scale;
    }
  }

  /// <summary>
  /// Interrupted ends skip the completion callback and keep it stored; only a natural finish from
  /// Update fires and clears it.
  /// </summary>
  private void EndCurrentZoop(bool interrupted = true)
  {
    if (!m_IsZooping)
    {
      return;
    }

    m_IsZooping = false;

    // Only a zoop out deactivates the object; OnDisable then calls back in, but m_IsZooping is
    // already false so it returns.
    if (!m_ActiveAfterZoop)
    {
      gameObject.SetActive(false);
    }

    // The resting scale and full alpha are restored even when hiding, so the next zoop in starts
    // from a known state.
    m_ScaleTarget.localScale = m_LocalScale;

    if (m_Fade != null)
    {
      m_Fade.ImmediatelyFinishFade();
      m_Fade.SetAlpha(1f);
    }

    if (interrupted == false && m_OnComplete != null)
    {
      m_OnComplete();
      m_OnComplete = null;
    }
  }

  /// <summary>
  /// Deactivating mid-zoop by other means counts as an interruption and drops the callback.
  /// </summary>
  private void OnDisable()
  {
    EndCurrentZoop();
  }
}
