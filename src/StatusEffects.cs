/*
 * Layers status-effect materials onto a renderer as extra material slots and fades their colour
 * alpha in and out. Each distinct Material is tracked by one EffectMaterial in
 * m_StatusEffectStack, which holds the integer handles given to callers. The most recently applied
 * or pulsed entry sits at the front. The static entry points find the StatusEffects component
 * under a GameObject and forward the call to it. Applying or pulsing an effect appends its
 * material to the renderer if needed, fades it in and fades out each other applied entry. Ending
 * the last handle of an effect fades it out and brings back the first remaining entry that still
 * has handles. Update advances the fades, strips the slots of faded entries and drops entries that
 * have no handles left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Core;

public partial class StatusEffects : MonoBehaviour
{
    partial class EffectMaterial
    {
        static EffectMaterial()
        {
            // Durations are in seconds. PULSE_SCALER multiplies the whole base colour, alpha
            // included.
            FADE_DURATION = 0.45f;
            PULSE_DURATION = 1.0f;
            PULSE_SCALER = 2.0f;
        }

        public EffectMaterial(Material material)
        {
            m_Handles = new List<int>();
            // An index of -1 means the material is not currently on the renderer.
            m_ActiveMaterialIndex = -1;
            m_Material = material;
        }

        public Material GetMaterial()
        {
            return m_Material;
        }

        public int GetID()
        {
            if(m_Material == null)
            {
                // A null material gets id 0. ApplyEffect matches entries by material instance id.
                return 0;
            }

            return m_Material.GetInstanceID();
        }

        public bool IsReadyForCleanUp()
        {
            // An entry can be cleaned up while it still has handles, as after HideAllEffects. Its
            // slot is freed, but the entry stays in the stack.
            return m_ActiveMaterialIndex >= 0 && m_State == State.InActive;
        }

        public bool IsReadyForRemoval()
        {
            return m_Handles.Count <= 0 && m_State == State.InActive;
        }

        public void FadeIn(Renderer targetRenderer)
        {
            if (targetRenderer == null)
                return;
            if (m_ActiveMaterialIndex < 0)
                return;
            if (m_Material == null)
                return;
            if (m_State == State.Active || m_State == State.FadingIn)
                return;

            // Reversing a fade-out sets the timer from the alpha ratio, so the fade-in resumes at
            // the current alpha. For example, with a renderer alpha of 0.2 and a base alpha of
            // 0.8, the ratio is 0.25 and the timer becomes 0.1125, which Update maps back to alpha
            // 0.2.
            if (m_State == State.FadingOut)
            {
                m_Timer = FADE_DURATION * Mathf.Clamp01(targetRenderer.materials[m_ActiveMaterialIndex].color.a/m_Material.color.a);
            }

            m_State = State.FadingIn;
            m_Pulsing = false;
        }

        public void FadeOut(Renderer targetRenderer)
        {
            if (targetRenderer == null)
                return;
            if (m_ActiveMaterialIndex < 0)
                return;
            if (m_Material == null)
                return;
            if (m_State == State.InActive || m_State == State.FadingOut)
                return;
            
            // For example, an alpha of 0.6 against a base of 0.8 gives a timer of 0.1125, and
            // fade-out continues from 0.6. During a pulse the ratio can exceed 1, which gives a
            // negative timer. Update uses Mathf.Min and LerpUnclamped, so that negative delta is
            // kept and fading starts above the base alpha.
            if (m_State == State.FadingIn || m_Pulsing)
            {
                m_Timer = FADE_DURATION * (1.0f - targetRenderer.materials[m_ActiveMaterialIndex].color.a / m_Material.color.a);
            }

            m_State = State.FadingOut;
            m_Pulsing = false;
        }

        public void Pulse(Renderer targetRenderer)
        {
            if(m_ActiveMaterialIndex < 0)
            {
                Debug.LogWarning("StatusEffects.EffectMaterial.Pulse: Cannot pulse an unapplied material.");
                return;
            }

            // The m_Pulsing flag is set after FadeIn clears it. Update's pulse branch runs only
            // once no fade is in progress, so a pulse waits for the fade-in to finish.
            if (m_State == State.InActive || m_State == State.FadingOut)
            {
                FadeIn(targetRenderer);
            }

            m_Pulsing = true;
        }

        public void Update(Renderer targetRenderer)
        {
            // The index is checked against the renderer's current slot count before it is used.
            if (m_ActiveMaterialIndex < 0 || m_ActiveMaterialIndex >= targetRenderer.materials.Length)
                return;

            Material material = targetRenderer.materials[m_ActiveMaterialIndex];
            if (material == null)
                return;
            if (m_Material == null)
                return;

            if (m_State == State.FadingIn)
            {
                //Fade In
                m_Timer += Time.deltaTime;
                float delta = Mathf.Clamp01(m_Timer / FADE_DURATION);
                material.color = Color.Lerp(Util.NewColor(m_Material.color, 0.0f), m_Material.color, delta);

                // The test is strictly greater, so full alpha is written before the state changes.
                // The reset timer is then reused by the pulse branch.
                if(m_Timer > FADE_DURATION)
                {
                    m_State = State.Active;
                    m_Timer = 0.0f;
                }
            }
            else if(m_State == State.FadingOut)
            {
                //Fade Out
                m_Timer += Time.deltaTime;
                float delta = Mathf.Min(m_Timer / FADE_DURATION, 1.0f);
                material.color = Color.LerpUnclamped(m_Material.color, Util.NewColor(m_Material.color, 0.0f), delta);

                if (m_Timer > FADE_DURATION)
                {
                    m_State = State.InActive;
                    m_Timer = 0.0f;
                }
            }
            else if (m_Pulsing)
            {
                m_Timer += Time.deltaTime;
                // This forms a triangle wave. With a duration of 1, a timer of 0.25 gives 0.5, 0.5
                // gives 1 and 1.0 gives 0, so the colour rises to base times PULSE_SCALER and
                // falls back.
                float delta = 1.0f - Mathf.Abs(Mathf.Clamp01(m_Timer / PULSE_DURATION) * 2.0f - 1.0f);
                material.color = Color.Lerp(m_Material.color, m_Material.color * PULSE_SCALER, delta);

                if (m_Timer > PULSE_DURATION)
                {
                    m_Pulsing = false;
                    m_Timer = 0.0f;
                }
            }
        }
    }

    public static int ApplyEffect(GameObject target, Material effectMaterial)
    {
        // Returns -1 when the target has no StatusEffects component in itself or its children.
        StatusEffects statusEffects = target.GetComponentInChildren<StatusEffects>();
        if (statusEffects == null)
            return -1;

        return statusEffects.ApplyEffect(effectMaterial);
    }

    public static void PulseEffect(GameObject target, int effectHandle)
    {
        StatusEffects statusEffects = target.GetComponentInChildren<StatusEffects>();
        if (statusEffects == null)
            return;

        statusEffects.PulseEffect(effectHandle);
    }

    public static void EndEffect(GameObject target, int effectHandle)
    {
        StatusEffects statusEffects = target.GetComponentInChildren<StatusEffects>();
        if (statusEffects == null)
            return;

        statusEffects.EndEffect(effectHandle);
    }

    public static void ClearEffects(GameObject target)
    {
        StatusEffects statusEffects = target.GetComponentInChildren<StatusEffects>();
        if (statusEffects == null)
            return;

        statusEffects.EndAllEffects();
    }

    public static void HideEffects(GameObject target)
    {
        StatusEffects statusEffects = target.GetComponentInChildren<StatusEffects>();
        if (statusEffects == null)
            return;

        statusEffects.HideAllEffects();
    }

    public static void TransferEffects(GameObject fromGameObject, GameObject toGameObject)
    {
        StatusEffects fromStatusEffects = fromGameObject.GetComponentInChildren<StatusEffects>();
        StatusEffects toStatusEffects = toGameObject.GetComponentInChildren<StatusEffects>();
        if (fromStatusEffects == null || toStatusEffects == null)
            return;

        // Walking from back to front re-inserts each material at index 0, so the target ends up in
        // the source's order with the source's front entry faded in. Each material's instance id
        // becomes its handle on the target.
        for(int i = 0; i < fromStatusEffects.m_StatusEffectStack.Count; i++)
        {
            int reverseIndex = fromStatusEffects.m_StatusEffectStack.Count - 1 - i;
            toStatusEffects.ApplyEffect(fromStatusEffects.m_StatusEffectStack[reverseIndex].GetMaterial(), fromStatusEffects.m_StatusEffectStack[reverseIndex].GetID());
        }
    }

    private void Update()
    {
        for (int i = 0; i < m_StatusEffectStack.Count; i++)
        {
            // RemoveAt followed by i-- keeps the next entry from being skipped.
            m_StatusEffectStack[i].Update(m_TargetRenderer);

            if(m_StatusEffectStack[i].IsReadyForCleanUp())
            {
                // Cleanup runs before the removal check, so an entry's renderer slot is stripped
                // before the entry leaves the stack.
                CleanUpMaterial(m_StatusEffectStack[i]);
            }
            if (m_StatusEffectStack[i].IsReadyForRemoval())
            {
                m_StatusEffectStack.RemoveAt(i);
                i--;
                continue;
            }
        }
    }

    private int GetHandle()
    {
        // Returns one more than the largest handle in use, or 0 when there is none. For example,
        // handles {0, 3} and {5} give 6.
        int handle = 0;
        foreach (EffectMaterial material in m_StatusEffectStack)
        {
            foreach (int id in material.m_Handles)
            {
                if (id >= handle)
                    handle = id+1;
            }
        }

        return handle;
    }

    private int ApplyEffect(Material material, int handle = -1)
    {
        //Get material
        EffectMaterial effectMaterial = m_StatusEffectStack.Find(x => x.GetID() == material.GetInstanceID());
        // A Material shared by several effects maps to one entry with several handles. A new entry
        // goes to the front of the stack. Passing a handle of -1 allocates a fresh one through
        // GetHandle.
        if (effectMaterial == null)
        {
            effectMaterial = new EffectMaterial(material);

            //Add new material
            m_StatusEffectStack.Insert(0, effectMaterial);
        }

        //Get Handle
        int ret = handle >= 0 ? handle : GetHandle();

        //Add handle
        effectMaterial.m_Handles.Add(ret);

        //Apply to renderer
        ApplyMaterial(effectMaterial);

        //Make sure first material step is fading in
        effectMaterial.FadeIn(m_TargetRenderer);

        //Fade out other materials
        foreach (EffectMaterial entry in m_StatusEffectStack)
        {
            // Only entries that currently have a renderer slot are faded. The applied entry is
            // excluded by its id.
            if(entry.m_ActiveMaterialIndex >= 0 && entry.GetID() != effectMaterial.GetID())
            {
                entry.FadeOut(m_TargetRenderer);
            }
        }

        return ret;
    }

    private void PulseEffect(int effectHandle)
    {
        //Get material.
        EffectMaterial material = m_StatusEffectStack.Find(x => x.m_Handles.Contains(effectHandle));
        if (material == null)
            return;

        //Reorder on stack
        m_StatusEffectStack.Remove(material);
        // Moving the entry to the front makes it the first candidate EndEffect falls back to.
        m_StatusEffectStack.Insert(0, material);

        //Apply material
        ApplyMaterial(material);

        //Pulse
        material.Pulse(m_TargetRenderer);

        //Fade out other materials.
        foreach (EffectMaterial entry in m_StatusEffectStack)
        {
            if (entry.m_ActiveMaterialIndex >= 0 && entry.GetID() != material.GetID())
            {
                entry.FadeOut(m_TargetRenderer);
            }
        }
    }

    private void EndEffect(int effectHandle)
    {
        //Get material.
        EffectMaterial material = m_StatusEffectStack.Find(x => x.m_Handles.Contains(effectHandle));
        // An unknown handle is ignored.
        if (material == null)
            return;

        //Remove handle
        material.m_Handles.Remove(effectHandle);

        //Hide if not required
        if (material.m_Handles.Count <= 0)
        {
            // The ended entry now has no handles, so the search below skips it and revives the
            // first entry in stack order that still has handles.
            material.FadeOut(m_TargetRenderer);

            //Fade effect on next material.
            for(int i = 0; i < m_StatusEffectStack.Count; i++)
            {
                if (m_StatusEffectStack[i].m_Handles.Count <= 0)
                    continue;

                ApplyMaterial(m_StatusEffectStack[i]);
                m_StatusEffectStack[i].FadeIn(m_TargetRenderer);
                break;
            }
        }
    }

    private void EndAllEffects()
    {
        foreach(EffectMaterial material in m_StatusEffectStack)
        {
            // Clearing the handles lets Update remove these entries once they have faded.
            // HideAllEffects keeps the handles, so hidden entries stay and can be pulsed or ended
            // later.
            material.m_Handles.Clear();
            material.FadeOut(m_TargetRenderer);
        }
    }

    private void HideAllEffects()
    {
        foreach (EffectMaterial material in m_StatusEffectStack)
        {
            material.FadeOut(m_TargetRenderer);
        }
    }

    private void ApplyMaterial(EffectMaterial materialToApply)
    {
        if (m_TargetRenderer == null)
        {
            Debug.LogError("StatusEffects.ApplyMaterial: Null target renderer on " + gameObject.name + ".", gameObject);
            return;
        }

        // An entry that already has a slot is left alone. Otherwise its material is appended as
        // the last slot, so a renderer with 2 materials gives index 2.
        if (materialToApply.m_ActiveMaterialIndex >= 0)
            return;

        Material[] activeMaterials = m_TargetRenderer.materials;
        Array.Resize(ref activeMaterials, activeMaterials.Length + 1);
        activeMaterials[activeMaterials.Length-1] = materialToApply.GetMaterial();
        m_TargetRenderer.materials = activeMaterials;
        materialToApply.m_ActiveMaterialIndex = activeMaterials.Length - 1;
    }

    private void CleanUpMaterial(EffectMaterial materialToCleanUp)
    {
        if (m_TargetRenderer == null)
        {
            Debug.LogError("StatusEffects.CleanUpMaterial: Null target renderer on " + gameObject.name + ".", gameObject);
            return;
        }

        if (materialToCleanUp.m_ActiveMaterialIndex < 0)
            return;

        //Remove material
        Material[] activeMaterials = m_TargetRenderer.materials;
        // Later slots shift down by one before the array shrinks. For example, [body, A, B] with A
        // removed at index 1 becomes [body, B], and the loop below moves B's index from 2 to 1.
        for (int i = materialToCleanUp.m_ActiveMaterialIndex; i < m_TargetRenderer.materials.Length-1; i++)
        {
            activeMaterials[i] = m_TargetRenderer.materials[i+1];
        }
        Array.Resize(ref activeMaterials, activeMaterials.Length-1);
        m_TargetRenderer.materials = activeMaterials;

        //Update index on other materials
        foreach (EffectMaterial entry in m_StatusEffectStack)
        {
            if(entry.m_ActiveMaterialIndex > materialToCleanUp.m_ActiveMaterialIndex)
            {
                --entry.m_ActiveMaterialIndex;
            }
        }

        // Setting -1 lets ApplyMaterial append this material again on a later apply or pulse.
        materialToCleanUp.m_ActiveMaterialIndex = -1;
    }
}
