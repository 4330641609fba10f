using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A developer's test of the status effect materials on a model: the materials, the model, the
// button copied for each test, and the effects and fades it has started.
public partial class StatusEffectTester
{
    public Material[] m_Effects = new Material[0];
    public GameObject m_Tester;
    public Button m_Button;
    public Transform m_ButtonParent;

    private int[] m_EffectIDs = new int[0];
    private List<FadeBehaviour.FadeTarget> targs = new List<FadeBehaviour.FadeTarget>();
}
