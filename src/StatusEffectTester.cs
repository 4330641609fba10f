/*
 * Debug panel for applying, pulsing and ending status effects on m_Tester. Slot 0 of m_EffectIDs
 * holds the random effect, and slot i+1 holds m_Effects[i]. Each slot starts at -1 until an effect
 * is applied to it. Fade and UnFade fade every material under m_Tester out and back using a shared
 * target list.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class StatusEffectTester : MonoBehaviour {
	// Use this for initialization
	void Start () {
        m_EffectIDs = new int[m_Effects.Length + 1];
        m_EffectIDs[0] = -1;

        // m_Button itself becomes the random-effect button. Each clone clears whatever it carries
        // over from m_Button, so it calls only the handler added next.
        m_Button.onClick.RemoveAllListeners();
        m_Button.onClick.AddListener(() => { TestRandomEffect(); });
        m_Button.transform.SetParent(m_ButtonParent);
        m_Button.GetComponentInChildren<Text>().text = "Test Rando";

        Button closeOff = Instantiate(m_Button);
        closeOff.onClick.RemoveAllListeners();
        closeOff.onClick.AddListener(() => { EndEffect(0); });
        closeOff.transform.SetParent(m_ButtonParent);
        closeOff.GetComponentInChildren<Text>().text = "End Rando";

        for (int i = 0; i < m_Effects.Length; i++)
        {
            m_EffectIDs[i+1] = -1;
            // The labels use the 0-based i, while the handlers use slot i+1. For example, "Test 0"
            // fills m_EffectIDs[1] with m_Effects[0].
            int effectIndex = i + 1;

            Button testEff = Instantiate(m_Button);
            testEff.onClick.RemoveAllListeners();
            testEff.onClick.AddListener(() => { TestEffect(effectIndex); });
            testEff.transform.SetParent(m_ButtonParent);
            testEff.GetComponentInChildren<Text>().text = "Test " + i;

            Button pulseEff = Instantiate(m_Button);
            pulseEff.onClick.RemoveAllListeners();
            pulseEff.onClick.AddListener(() => { PulseEffect(effectIndex); });
            pulseEff.transform.SetParent(m_ButtonParent);
            pulseEff.GetComponentInChildren<Text>().text = "Pulse " + i;

            Button endEff = Instantiate(m_Button);
            endEff.onClick.RemoveAllListeners();
            endEff.onClick.AddListener(() => { EndEffect(effectIndex); });
            endEff.transform.SetParent(m_ButtonParent);
            endEff.GetComponentInChildren<Text>().text = "End " + i;
        }
	}

    public void Fade()
    {
        // Only the targets from the latest Fade are kept. UnFade reverses exactly these, and does
        // nothing if Fade has not run.
        targs.Clear();
        Renderer[] rends = m_Tester.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in rends)
        {
            // Every material slot on every child renderer becomes its own fade target.
            for (int i = 0; i < rend.materials.Length; i++)
            {
                targs.Add(new FadeBehaviour.FadeTarget(rend, i, FadeBehaviour.DEFAULT_FADE_SHADER));
            }
        }

        foreach (FadeBehaviour.FadeTarget targ in targs)
        {
            targ.StartFade(new FadeBehaviour.FadeDetails(new Color(0.0f, 0.0f, 0.0f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.0f, 1.0f, 1.0f));
        }
    }

    public void UnFade()
    {
        foreach (FadeBehaviour.FadeTarget targ in targs)
        {
            targ.StartFade(targ.InstantiateReverseFade(new FadeBehaviour.FadeDetails(new Color(0.0f, 0.0f, 0.0f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.0f, 1.0f, 1.0f)));
        }
    }

    public void TestRandomEffect()
    {
        int index = UnityEngine.Random.Range(0, m_Effects.Length);
        // Each random test overwrites slot 0, so "End Rando" ends only the most recent random
        // effect.
        m_EffectIDs[0] = StatusEffects.ApplyEffect(m_Tester, m_Effects[index]);
    }

    public void TestEffect(int index)
    {
        m_EffectIDs[index] = StatusEffects.ApplyEffect(m_Tester, m_Effects[index - 1]);
    }

    public void EndEffect(int index)
    {
        StatusEffects.EndEffect(m_Tester, m_EffectIDs[index]);
    }

    public void PulseEffect(int index)
    {
        StatusEffects.PulseEffect(m_Tester, m_EffectIDs[index]);
    }
}
