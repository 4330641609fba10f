/*
 * Animates the color of single renderer materials under this object, with at most one running fade
 * per renderer and material index pair. A FadeTarget names that pair, saves a copy of the original
 * material on Setup and swaps shaders by alpha. FadeDetails holds the colors and timings, and a
 * FadeInstance runs one target with one details object. StartFade either adds a new FadeInstance
 * or replaces the running one for an equal target. LateUpdate advances every instance each frame,
 * then removes finished ones and invokes their details' onComplete event; the static helpers find
 * the owning behaviour by searching up from a renderer.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Behaviour for handling multiple different kinds of fade actions.
/// All renderers that fade must be children of the same game object
/// that has this behaviour attached.
/// 
/// To make an object fade, call StartFade with a FadeTarget and FadeDetails.
/// </summary>
public partial class FadeBehaviour : MonoBehaviour
{
    #region Static Section

    /// <summary>
    /// The shader to use to make the renderer semi-transparent
    /// </summary>
    public static string DEFAULT_FADE_SHADER = "Custom/TransparentPhysicalShader";
    
    /// <summary>
    /// Check if a renderer is currently fading
    /// </summary>
    public static bool IsFading(Renderer renderer, int materialIndex)
    {
        if (renderer == null)
            return false;
        
        // Searches the renderer's own object and its ancestors, so a renderer outside any
        // FadeBehaviour's hierarchy is reported as not fading.
        var fadeBehaviour = renderer.gameObject.GetComponentInParent<FadeBehaviour>();
        if (fadeBehaviour == null)
            return false;
        
        // Linear scan; StartFade replaces an existing instance for an equal target instead of
        // adding a second one, so one match settles the answer.
        for (int i = 0; i < fadeBehaviour.m_CurrentFades.Count; i++)
        {
            if (fadeBehaviour.m_CurrentFades[i].GetTarget().Matches(renderer, materialIndex))
            {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Immediately stop the fade without completing it
    /// </summary>
    public static void EndFade(Renderer renderer, int materialIndex)
    {
        var fadeBehaviour = renderer.gameObject.GetComponentInParent<FadeBehaviour>();
        if (fadeBehaviour == null)
            return;

        for (int i = 0; i < fadeBehaviour.m_CurrentFades.Count; i++)
        {
            var thisFade = fadeBehaviour.m_CurrentFades[i];
            // Only the first match is removed, and its onComplete event still fires, so listeners
            // see the same signal as for a fade that ran to its end; the material keeps whatever
            // color it had reached.
            if (thisFade.GetTarget().Matches(renderer, materialIndex))
            {
                fadeBehaviour.m_CurrentFades.Remove(thisFade);
                thisFade.Trigger_onComplete();
                // Returning straight after Remove keeps the loop from reading on through the
                // shortened list.
                return;
            }
        }
    }

    #endregion

    /// <summary>
    /// Start a fade on the passed in target. A fade already running on the
    /// same target is replaced, unless that fade is high priority and this
    /// one is not.
    /// </summary>
    public void StartFade(FadeTarget target, FadeDetails details, bool highPriority, bool oneStageFade)
    {
        // A target whose renderer is missing or whose material index is out of range yields a null
        // material, and the request is dropped with no callback.
        if (target == null || target.GetMaterial() == null || details == null)
            return;

        for (int i = 0; i < m_CurrentFades.Count; i++)
        {
            var currentFade = m_CurrentFades[i];
            // Equality compares renderer instance ID and material index only, so a fresh
            // FadeTarget object for the same slot counts as the same target.
            if (target.Equals(currentFade.GetTarget()))
            {
                // A high-priority request always wins, and a normal request only replaces a normal
                // fade; a normal request that meets a running high-priority fade is dropped, and
                // its onComplete never fires.
                if (highPriority || !currentFade.IsHighPriority())
                {
                    // Taking over the saved original material, rather than calling Setup, keeps
                    // the real pre-fade material; the new FadeInstance reads its start color from
                    // the current mid-fade color, so the new fade carries on from where the old
                    // one stopped.
                    target.CopySetup(currentFade.GetTarget());
                    m_CurrentFades.Add(new FadeInstance(target, details, highPriority, oneStageFade));
                    m_CurrentFades.Remove(currentFade);
                    // The replaced fade's onComplete fires after the new fade is already
                    // registered, so IsFading for this slot stays true inside that callback.
                    currentFade.Trigger_onComplete();
                }
                return;
            }
        }

        // First fade on this slot: save the original material before any color changes.
        target.Setup();
        m_CurrentFades.Add(new FadeInstance(target, details, highPriority, oneStageFade));
    }

    private void LateUpdate()
    {
        // m_FinishedFades is a reused scratch list, emptied every frame.
        m_FinishedFades.Clear();
        // Finished instances are collected first and removed in a second loop, because removing
        // from m_CurrentFades inside this loop would skip the next element, and onComplete
        // handlers may call StartFade and change the list.
        for (int i = 0; i < m_CurrentFades.Count; i++)
        {
            m_CurrentFades[i].Update(Time.deltaTime);
            if (m_CurrentFades[i].IsFinished())
            {
                m_FinishedFades.Add(m_CurrentFades[i]);
            }
        }

        for (int i = 0; i < m_FinishedFades.Count; i++)
        {
            m_CurrentFades.Remove(m_FinishedFades[i]);
            // Each instance is removed before its onComplete fires, so a handler that checks
            // IsFading for the same slot sees false and can start a new fade.
            m_FinishedFades[i].Trigger_onComplete();
        }
    }
    
    [System.Serializable]
    public partial class FadeTarget
    {
        public FadeTarget(Renderer renderer, int materialIndex, string shader)
        {
            m_FadeShader = DEFAULT_FADE_SHADER;

            m_Renderer = renderer;
            m_MaterialIndex = materialIndex;
            
            // This name is looked up by Shader.Find in ApplyShader; a null or empty name leaves
            // the shader unchanged when fading down.
            m_FadeShader = shader;
        }

        /// <summary>
        /// Check if this renderer is currently fading
        /// </summary>
        public bool IsFading()
        {
            return FadeBehaviour.IsFading(m_Renderer, m_MaterialIndex);
        }
        
        /// <summary>
        /// Returns the fade behaviour this target is on.
        /// Returns null if the renderer is null.
        /// </summary>
        public FadeBehaviour GetFadeBehaviour()
        {
            if (m_Renderer == null)
                return null; 
            
            // The behaviour is looked up once and cached, and later calls reuse it.
            if (m_FadeBehaviour == null)
                m_FadeBehaviour = m_Renderer.gameObject.GetComponentInParent<FadeBehaviour>();
            
            return m_FadeBehaviour;
        }

        /// <summary>
        /// Start a fade based on the passed in details
        /// </summary>
        public void StartFade(FadeDetails details, bool highPriority = false, bool oneStageFade = false)
        {
            if (m_Renderer == null || this == null || details == null)
                return;

            var fadeBehaviour = GetFadeBehaviour();
            if (fadeBehaviour == null)
            {
                // A missing behaviour is logged with the renderer's scene path and the request is
                // ignored, so no fade starts and no callback follows.
                Debug.LogError("FadeBehaviour.FadeTarget.StartFade: Renderer " + Core.DebugUtil.GetScenePath(m_Renderer.gameObject) + " does not have a fade behaviour.", m_Renderer.gameObject);
                return;
            }
            
            fadeBehaviour.StartFade(this, details, highPriority, oneStageFade);
        }
        
        /// <summary>
        /// Immediately stop the fade without completing it
        /// </summary>
        public void EndFade()
        {
            FadeBehaviour.EndFade(m_Renderer, m_MaterialIndex);
        }

        /// <summary>
        /// Instantiate a fade to return back to the original color
        /// using the settings from the passed in fade details
        /// </summary>
        public FadeDetails InstantiateReverseFade(FadeDetails details)
        {
            // The original is null until Setup or CopySetup has saved one, so a reverse fade can
            // only be built for a target that has been started.
            if (GetOriginalMaterial() == null)
                return null;

            // The reverse fade starts at the forward fade's intermediate color and ends at the
            // original material's color, reusing the forward delay and both durations; its
            // onComplete is a new, empty event.
            return new FadeDetails(details.GetIntermediateColor(), m_OriginalMaterial.color, details.GetDelay(), details.GetDuration1(), details.GetDuration2());
        }
        
        public void Setup()
        {
            // Runs once per target: an already saved original is kept, so later fades return to
            // the true starting material.
            if (GetMaterial() == null || GetOriginalMaterial() != null)
                return;
            
            // The saved copy is a separate Material, so color changes during the fade do not reach
            // it.
            m_OriginalMaterial = new Material(m_Renderer.materials[m_MaterialIndex]);

            Material newMaterial = new Material(m_Renderer.materials[m_MaterialIndex]);
            m_Renderer.materials[m_MaterialIndex] = newMaterial;
        }

        public void CopySetup(FadeTarget target)
        {
            if (target == null || target.GetOriginalMaterial() == null)
            {
                // Without an original to take over, fall back to saving this target's own.
                Setup();
                return;
            }

            // The original Material object is shared with the replaced target, not copied.
            m_OriginalMaterial = target.m_OriginalMaterial;
        }
        
        /// <summary>
        /// Assigns the fade shader to this material if the alpha is low enough,
        /// or assigns the original shader if the alpha is higher.
        /// </summary>
        public void ApplyShader(float alpha)
        {
            if (GetMaterial() == null)
                return;
            
            // If fading to an alpha lower than where we started,
            // switch to the see-through shader, otherwise, switch
            // to the normal shader.
            if (alpha < m_OriginalMaterial.color.a - Util.EPSILON)
            {
                if (!string.IsNullOrEmpty(m_FadeShader))
                {
                    Shader transparentShader = Shader.Find(m_FadeShader);
                    m_Renderer.materials[m_MaterialIndex].shader = transparentShader;
                    // _Transparency is set to 1 whenever the fade shader is applied; the visible
                    // alpha comes from the material color that FadeInstance animates.
                    m_Renderer.materials[m_MaterialIndex].SetFloat("_Transparency", 1.0f);
                }
            }
            else if (GetOriginalMaterial() != null)
            {
                Shader normalShader = m_OriginalMaterial.shader;
                m_Renderer.materials[m_MaterialIndex].shader = normalShader;
            }
        }

        /// <summary>
        /// The material this fade target will animate
        /// </summary>
        public Material GetMaterial()
        {
            if (m_Renderer == null)
            {
                if (GetFadeBehaviour() == null)
                    Debug.LogWarning("FadeBehaviour.FadeTarget.GetMaterial: Renderer is null.");
                else
                    Debug.LogWarning("FadeBehaviour.FadeTarget.GetMaterial: Renderer on fade behaviour " + m_FadeBehaviour.name + " is null.", m_FadeBehaviour.gameObject);
                
                return null;
            }
            
            // An index past the end logs a warning and returns null, and StartFade, Equals and
            // FadeInstance then treat the target as unusable.
            if (m_MaterialIndex >= m_Renderer.materials.Length)
            {
                Debug.LogWarning("FadeBehaviour.FadeTarget.GetMaterial: Material index " + m_MaterialIndex + " for renderer on game object" + m_Renderer.name + " is out of bounds.", m_FadeBehaviour.gameObject);

                return null;
            }
            return m_Renderer.materials[m_MaterialIndex];
        }

        /// <summary>
        /// The Material is replaced during the fade, so the original material
        /// must be saved here as well.
        /// </summary>
        public Material GetOriginalMaterial()
        {
            return m_OriginalMaterial;
        }

        /// <summary>
        /// Check if this target was setup with the passed in information
        /// </summary>
        public bool Matches(Renderer renderer, int materialIndex)
        {
            // Compares the renderer by Unity instance ID and ignores the Material, so it matches
            // whatever material instance currently sits in that slot.
            return m_Renderer.GetInstanceID() == renderer.GetInstanceID() &&
                   m_MaterialIndex == materialIndex;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Check if the renderers and material indexes are the same.
        /// Doesn't look at anything else, like the fade instances currently
        /// on this target, or the specific material instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Both targets must resolve a material; if either renderer is missing or its index is
            // out of range, the targets are not equal, even to themselves.
            FadeTarget otherTarget = (FadeTarget)obj;
            if (otherTarget == null || otherTarget.GetMaterial() == null || GetMaterial() == null)
                return false;
            
            return m_Renderer.GetInstanceID() == otherTarget.m_Renderer.GetInstanceID() &&
                m_MaterialIndex == otherTarget.m_MaterialIndex;
        }
    }

    [System.Serializable]
    public partial class FadeDetails {

        public FadeDetails(Color mid, Color end, float delay, float duration1, float duration2)
        {
            // Each constructor creates its own onComplete event, so listeners added to one details
            // object never fire for another built from it.
            onComplete = new UnityEvent();
            m_IntermediateColor = mid;
            m_EndColor = end;
            m_Delay = delay;
            m_Stage1Duration = duration1;
            m_Stage2Duration = duration2;
        }

        /// <summary>
        /// Copies the colors of another details object but takes new timings.
        /// </summary>
        public FadeDetails(FadeDetails details, float delay, float duration1, float duration2)
        {
            onComplete = new UnityEvent();
            m_IntermediateColor = details.m_IntermediateColor;
            m_EndColor = details.m_EndColor;
            m_Delay = delay;
            m_Stage1Duration = duration1;
            m_Stage2Duration = duration2;
        }
        
        /// <summary>
        /// Takes new colors but copies the delay and both durations of another details object.
        /// </summary>
        public FadeDetails(Color mid, Color end, FadeDetails details)
        {
            onComplete = new UnityEvent();
            m_IntermediateColor = mid;
            m_EndColor = end;
            m_Delay = details.m_Delay;
            m_Stage1Duration = details.m_Stage1Duration;
            m_Stage2Duration = details.m_Stage2Duration;
        }
        
        public Color GetIntermediateColor() { return m_IntermediateColor; }
        public Color GetEndColor() { return m_EndColor; }
        public float GetDelay() { return m_Delay; }
        public float GetDuration1() { return m_Stage1Duration; }
        public float GetDuration2() { return m_Stage2Duration; }
    }
    
    private partial class FadeInstance
    {
        /// <summary>
        /// Exponent applied to each stage's progress ratio; 1 keeps the interpolation linear.
        /// </summary>
        private static float CURVE_EXPONENT = 1.0f;

        public FadeInstance(FadeTarget target, FadeDetails deets, bool highPriority, bool oneStageFade)
        {
            // The start color stays black only when the target has no material, in which case
            // m_Target stays unset and Update only advances the timer.
            m_StartColor = Color.black;

            if (target == null || target.GetMaterial() == null)
                return;
            
            // The start color is whatever the material shows now, which lets a replacing fade
            // begin from the color the replaced fade had reached.
            m_StartColor = target.GetMaterial().color;

            m_Target = target;
            m_Details = deets;
            m_HighPriorityFade = highPriority;
            m_OneStageFade = oneStageFade;
        }

        public FadeTarget GetTarget() { return m_Target; }
        public bool IsHighPriority() { return m_HighPriorityFade; }
        
        public bool IsFinished()
        {
            // One-stage fades ignore duration1 and the intermediate color; with delay 1, duration1
            // 2 and duration2 3, a one-stage fade ends at 4 seconds and a two-stage fade at 6.
            if(m_OneStageFade)
            {
                return m_Timer >= m_Details.GetDelay() + m_Details.GetDuration2();
            }
            else
            {
                return m_Timer >= m_Details.GetDelay() + m_Details.GetDuration1() + m_Details.GetDuration2();
            }
        }

        public void Update(float deltaTime)
        {
            m_Timer += Time.deltaTime;
            
            // The timer advances even after the target loses its material, so such a fade still
            // reaches IsFinished and is removed.
            if (m_Target == null || m_Target.GetMaterial() == null)
                return;

            if (m_OneStageFade)
            {
                OneStageUpdate(deltaTime);
            }
            else
            {
                TwoStageUpdate(deltaTime);
            }
        }

        private void OneStageUpdate(float deltaTime)
        {
            float timer = m_Timer;
            // With a zero delay this float division gives infinity, or NaN at time zero, and
            // neither is below 1, so the wait is skipped instead of throwing.
            float ratio = timer / m_Details.GetDelay();
            
            if (ratio < 1.0f)
                return;
            
            timer -= m_Details.GetDelay();
            ratio = timer / m_Details.GetDuration2();

            if (ratio < 1.0f)
            {
                ratio = Mathf.Pow(Mathf.Clamp01(ratio), CURVE_EXPONENT);
                // The shader is chosen from the lower of the start and end alpha, so a fade going
                // down to transparency, or coming back up from it, uses the see-through shader for
                // its whole run.
                m_Target.ApplyShader(Mathf.Min(m_StartColor.a, m_Details.GetEndColor().a));
                m_Target.GetMaterial().color = Color.Lerp(m_StartColor, m_Details.GetEndColor(), ratio);
            }
            else if (!m_Stage1Complete)
            {
                // Past delay plus duration2, the exact end color and its matching shader are
                // applied once; m_Stage1Complete stops this repeating in later frames before the
                // instance is removed.
                m_Target.GetMaterial().color = m_Details.GetEndColor();
                m_Target.ApplyShader(m_Details.GetEndColor().a);
                m_Stage1Complete = true;
            }
        }
        
        private void TwoStageUpdate(float deltaTime)
        {
            // The shader for the end alpha is applied once, as stage two begins; stage one never
            // changes the shader.
            if (m_Timer >= m_Details.GetDelay() + m_Details.GetDuration1())
            {
                if (!m_Stage1Complete)
                {
                    m_Target.ApplyShader(m_Details.GetEndColor().a);
                    m_Stage1Complete = true;
                }
            }

            // Example with delay 1, duration1 2 and duration2 3: at timer 2 the delay ratio is 2,
            // and the remaining 1 second gives a stage-one ratio of 0.5, halfway from start to
            // intermediate; at timer 4.5 stage two has had 1.5 seconds, ratio 0.5, halfway from
            // intermediate to end.
            float timer = m_Timer;
            float ratio = timer / m_Details.GetDelay();
            
            if (ratio < 1.0f)
                return;

            timer -= m_Details.GetDelay();
            ratio = timer / m_Details.GetDuration1();

            if (ratio < 1.0f)
            {
                ratio = Mathf.Pow(Mathf.Clamp01(ratio), CURVE_EXPONENT);
                m_Target.GetMaterial().color = Color.Lerp(m_StartColor, m_Details.GetIntermediateColor(), ratio);
                return;
            }
            
            timer -= m_Details.GetDuration1();
            ratio = timer / m_Details.GetDuration2();
            
            if (ratio < 1.0f)
            {
                ratio = Mathf.Pow(Mathf.Clamp01(ratio), CURVE_EXPONENT);
                m_Target.GetMaterial().color = Color.Lerp(m_Details.GetIntermediateColor(), m_Details.GetEndColor(), ratio);
                return;
            }
            
            // Past both stages the color is pinned to the exact end color, since the last lerp
            // step may have stopped short of it.
            m_Target.GetMaterial().color = m_Details.GetEndColor();
        }

        public void Trigger_onComplete()
        {
            m_Details.onComplete.Invoke();
        }
    }
}
