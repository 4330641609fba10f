/*
 * Moves this transform from a recorded origin toward m_Target along an arc after m_Delay, with
 * optional rotation and a start-to-end scale factor. It either loops or fires m_OnComplete once.
 * Start records the origin pose, and later enables replay the motion when m_ZingOnEnable is set.
 */
using System;
using Core;
using UnityEngine;
using UnityEngine.Events;

public class Zinger : MonoBehaviour
{
   public Transform m_Target;
   public bool m_Loop;
   public bool m_DestroyOnComplete;
   public float m_Delay;
   public float m_AnimationArc;
   public bool m_AnimateScale;
   public int m_Siblings;
   public bool m_AnimateRotation;
   public bool m_ZingOnEnable = true;
   public float m_AnimationDuration = 1F;
   public AnimationCurve m_AnimationCurve = AnimationCurve.Linear(0F, 0F, 1F, 1F);
   public float m_StartScale = 1F;
   public float m_EndScale = 1F;
   public UnityEvent m_OnComplete = new UnityEvent();
   private bool m_Initialized;
   private bool m_Zinging;
   private float m_Timer;
   private Vector3 m_OriginPosition = Vector3.zero;
   private Quaternion m_OriginRotation = Quaternion.identity;
   private Vector3 m_OriginScale = Vector3.zero;

   /// <summary>
   /// While the animation runs, only the stored origin changes; the new position takes effect at
   /// the next reset.
   /// </summary>
   public void SetOriginPosition(Vector3 position) {
      if(!this.m_Zinging) {
         this.transform.position = position;
      }

      this.m_OriginPosition = position;
   }

   /// <summary>
   /// Does nothing before Start has recorded the origin, so it never snaps the transform to the
   /// zero defaults.
   /// </summary>
   public void ResetEvent() {
      if(this.m_Initialized) {
         this.m_Timer = 0.0F;
         this.m_Zinging = false;
         this.transform.position = this.m_OriginPosition;
         this.transform.rotation = this.m_OriginRotation;
         this.transform.localScale = this.m_OriginScale;
      }
   }

   public void ZingEvent() {
      this.ResetEvent();
      this.m_Zinging = true;
   }

   private void Initialize() {
      this.m_OriginPosition = this.transform.position;
      this.m_OriginRotation = this.transform.rotation;
      this.m_OriginScale = this.transform.localScale;
      this.m_Initialized = true;
   }

   private void Start() {
      this.Initialize();
      if(this.m_ZingOnEnable) {
         this.ZingEvent();
      }

   }

   private void OnEnable() {
      if(this.m_Initialized && this.m_ZingOnEnable) {
         this.ZingEvent();
         // Running Update at once applies the starting pose in this frame, so the last pose is not
         // shown for a frame.
         this.Update();
      }

   }

   private void Update() {
      if(this.m_Zinging) {
         this.m_Timer += Time.deltaTime;
         if(this.m_Timer >= this.m_Delay) {
            float delay_timer = this.m_Timer - this.m_Delay;
            // Example: with delay 0.5, duration 2 and timer 1.5, delay_timer is 1 and the curve
            // receives a clamped input of 0.5.
            float normalized_time = this.m_AnimationCurve.Evaluate(Mathf.Clamp01(delay_timer / this.m_AnimationDuration));
            this.transform.position = Util.LerpArc2(this.m_OriginPosition, this.m_Target.position, this.m_AnimationArc, normalized_time);
            if(this.m_AnimateRotation) {
               this.transform.rotation = Quaternion.Slerp(this.m_OriginRotation, this.m_Target.rotation, normalized_time);
            }

            // Unclamped, so a curve that goes beyond 0..1 pushes the scale past m_StartScale or
            // m_EndScale.
            this.transform.localScale = this.m_OriginScale*Mathf.LerpUnclamped(this.m_StartScale, this.m_EndScale, normalized_time);
            if(this.m_Loop) {
               // Wrapping by duration plus delay replays the delay on each cycle: with both set to
               // 1, a timer of 2.1 becomes 0.1.
               this.m_Timer = this.m_Timer%(this.m_AnimationDuration + this.m_Delay);
            } else if(delay_timer > this.m_AnimationDuration) {
               // Without looping this runs once, when delay_timer is strictly past the duration;
               // by then the clamped pose already sits at the end.
               this.m_OnComplete.Invoke();
               if(this.m_DestroyOnComplete) {
                  UnityEngine.Object.Destroy(this.gameObject);
               } else {
                  this.m_Zinging = false;
               }
            }
         }

      }
   }
}
