/*
 * Plays a short scale-and-fade animation when a UI object is shown or hidden, and deactivates the
 * object when a hide finishes. The static helpers look up the component; when it is absent they
 * call SetActive at once and run the callback first. ZoopEvent sets the origin and destination
 * scales and starts the fade. Update moves the scale along the curve in unscaled time.
 * EndCurrentZoop restores the resting scale and alpha and decides whether the callback runs.
 */
using System;
using Core;
using UnityEngine;

[DisallowMultipleComponent]
public class ZoopAnimation : MonoBehaviour
{
   public static readonly float ZOOP_DURATION = 0.15F;
   public static readonly float ZOOP_SCALE = 0.95F;
   /// <summary>
   /// Overshoot curve: going from scale 0.95 to 1, the 1.7 key gives 0.95 + 0.05 * 1.7 = 1.035 just
   /// before it settles at 1.
   /// </summary>
   public static readonly AnimationCurve DEFAULT_CURVE_IN = new AnimationCurve(new Keyframe[]{new Keyframe(0.0F, 0.0F), new Keyframe(0.88F, 1.7F), new Keyframe(1.0F, 1.0F)});
   public static readonly AnimationCurve DEFAULT_CURVE_OUT = AnimationCurve.Linear(0.0F, 0.0F, 1.0F, 1.0F);
   public bool m_LockXScale;
   public bool m_LockYScale;
   public UITintable m_Fade;
   public Transform m_ScaleTarget;
   /// <summary>
   /// Resting scale. A show ends at it, a hide starts from it, and the lock flags hold its X or Y.
   /// </summary>
   public Vector3 m_LocalScale = Vector3.one;
   private bool m_ActiveAfterZoop;
   private bool m_IsZooping;
   private float m_ZoopTimer;
   private float m_ZoopDuration = ZOOP_DURATION;
   private AnimationCurve m_ZoopCurve;
   private Vector3 m_OriginScale = Vector3.zero;
   private Vector3 m_DestinationScale = Vector3.zero;
   private Action m_OnComplete;

   public static void StopZooping(GameObject gameObject) {
      if(gameObject != null) {
         ZoopAnimation zoop = gameObject.GetComponent<ZoopAnimation>();
         if(zoop != null) {
            zoop.EndCurrentZoop(true);
         }
      }
   }

   public static void StartZoop(GameObject gameObject, bool active = true, Action onComplete = null) {
      if(gameObject != null) {
         ZoopAnimation zoop = gameObject.GetComponent<ZoopAnimation>();
         if(zoop == null) {
            if(onComplete != null) {
               onComplete();
            }

            gameObject.SetActive(active);
         } else {
            // The callback is stored before ZoopEvent because ZoopEvent may run it at once when no
            // animation is needed, or keep it for the end of a zoop already heading the same way.
            zoop.m_OnComplete = onComplete;
            zoop.ZoopEvent(active);
         }
      }
   }

   public static void ToggleZoop(GameObject gameObject) {
      if(gameObject != null) {
         ZoopAnimation zoop = gameObject.GetComponent<ZoopAnimation>();
         if(zoop == null) {
            gameObject.SetActive(!gameObject.activeSelf);
         } else {
            zoop.ToggleZoopEvent();
         }
      }
   }

   public static void ForceZoop(GameObject gameObject, bool active = true, Action onComplete = null) {
      ZoopAnimation zoop = gameObject.GetComponent<ZoopAnimation>();
      if(zoop == null) {
         if(onComplete != null) {
            onComplete();
         }

         gameObject.SetActive(active);
      } else {
         zoop.m_OnComplete = onComplete;
         zoop.ForcedZoopEvent(active);
      }
   }

   /// <summary>
   /// True when a ZoopAnimation on this object or on one of its parents is in the middle of a zoop.
   /// </summary>
   public static bool CheckForZoop(GameObject gameObject) {
      ZoopAnimation[] zoops = gameObject.GetComponentsInParent<ZoopAnimation>();
      int length = zoops.Length;

      for(int i = 0; i < length; ++i) {
         ZoopAnimation zoop = zoops[i];
         if(zoop.IsZooping()) {
            return true;
         }
      }

      return false;
   }

   public bool IsZooping() {
      return this.m_IsZooping;
   }

   public void ToggleZoopEvent() {
      bool active = !this.gameObject.activeSelf;
      this.ZoopEvent(active);
   }

   public void ForcedZoopEvent(bool active) {
      this.ZoopEvent(active, true);
   }

   public void ZoopEvent(bool active) {
      this.ZoopEvent(active, false);
   }

   public void ZoopEvent(bool active, bool forceReAnimate) {
      this.ZoopEvent(active, ZOOP_DURATION, ZOOP_SCALE, active?DEFAULT_CURVE_IN:DEFAULT_CURVE_OUT, forceReAnimate);
   }

   public void ZoopEvent(bool active, float zoopDuration, float zoopScale, AnimationCurve curve, bool forceReAnimate = false) {
      // Starts only when the object is not already heading to the same state and there is
      // something to change, or when forced. For example, an active, idle object that is asked to
      // show again skips the animation and falls to the branch below, which runs any pending
      // callback at once. A hide requested during a show restarts from the hide scales.
      if((!this.m_IsZooping || this.m_ActiveAfterZoop != active) && (forceReAnimate || this.m_IsZooping || this.gameObject.activeSelf != active)) {
         this.EndCurrentZoop(true);
         UIButtonBloop.StopBlooping(this.gameObject);
         BloopAnimation.StopBlooping(this.gameObject);
         // Only objects with a RectTransform get a UITintable, added when missing, so that they
         // fade together with the scale.
         if(this.m_Fade == null && this.GetComponent<RectTransform>() != null) {
            this.m_Fade = this.gameObject.GetComponent<UITintable>();
            if(this.m_Fade == null) {
               this.m_Fade = this.gameObject.AddComponent<UITintable>();
            }
         }

         if(this.m_ScaleTarget == null) {
            this.m_ScaleTarget = this.transform;
         }

         // The object stays active for the whole zoop, even when hiding, so Update keeps running;
         // EndCurrentZoop deactivates it afterwards.
         this.gameObject.SetActive(true);
         this.m_ActiveAfterZoop = active;
         this.m_IsZooping = true;
         this.m_ZoopTimer = 0.0F;
         this.m_ZoopDuration = ZOOP_DURATION;
         this.m_ZoopCurve = curve;
         if(active) {
            this.m_OriginScale = Vector3.one*zoopScale;
            this.m_DestinationScale = this.m_LocalScale;
            if(this.m_Fade != null) {
               this.m_Fade.SetAlpha(0.0F);
               this.m_Fade.StartFadeIn(this.m_ZoopDuration);
            }
         } else {
            this.m_OriginScale = this.m_LocalScale;
            this.m_DestinationScale = Vector3.one*zoopScale;
            if(this.m_Fade != null) {
               this.m_Fade.SetAlpha(1.0F);
               this.m_Fade.StartFadeOut(this.m_ZoopDuration);
            }
         }
      } else if(!this.m_IsZooping && this.m_OnComplete != null) {
         Action onComplete = this.m_OnComplete;
         this.m_OnComplete = null;
         onComplete();
      }

   }

   private void Update() {
      if(this.m_IsZooping) {
         // Unscaled time keeps zoops running when the time scale is zero, and the Util.SPF30 cap
         // limits how far one slow frame can advance the animation.
         this.m_ZoopTimer += Mathf.Min(Time.unscaledDeltaTime, Util.SPF30);
         if(this.m_ZoopTimer > this.m_ZoopDuration) {
            // After the zoop ends here, the scale write below still runs this frame with a clamped
            // time of 1, which leaves the destination scale.
            this.EndCurrentZoop(false);
         }

         float normalizedTime = Mathf.Clamp01(this.m_ZoopTimer/this.m_ZoopDuration);
         if(this.m_ZoopCurve != null) {
            normalizedTime = this.m_ZoopCurve.Evaluate(normalizedTime);
         }

         Vector3 scale = Vector3.LerpUnclamped(this.m_OriginScale, this.m_DestinationScale, normalizedTime);
         if(this.m_LockXScale) {
            scale.x = this.m_LocalScale.x;
         }

         if(this.m_LockYScale) {
            scale.y = this.m_LocalScale.y;
         }

         this.m_ScaleTarget.localScale = scale;
      }
   }

   /// <summary>
   /// m_IsZooping is cleared first because deactivating the object triggers OnDisable, which calls
   /// back in and now returns at once. An interrupted ending never runs the callback.
   /// </summary>
   private void EndCurrentZoop(bool interrupted) {
      if(this.m_IsZooping) {
         this.m_IsZooping = false;
         if(!this.m_ActiveAfterZoop) {
            this.gameObject.SetActive(false);
         }

         this.m_ScaleTarget.localScale = this.m_LocalScale;
         if(this.m_Fade != null) {
            this.m_Fade.ImmediatelyFinishFade();
            this.m_Fade.SetAlpha(1.0F);
         }

         if(!interrupted && this.m_OnComplete != null) {
            this.m_OnComplete();
            this.m_OnComplete = null;
         }
      }
   }

   /// <summary>
   /// Disabling the object in the middle of a zoop counts as an interruption, so the callback is
   /// dropped and the resting scale is restored.
   /// </summary>
   private void OnDisable() {
      this.EndCurrentZoop(true);
   }
}
