using System.Collections.Generic;
using UnityEngine;

// The effect layers drawn over a character's renderer: one material each, stacked newest first,
// each fading in, holding, pulsing and fading out on its own.
public partial class StatusEffects
{
    partial class EffectMaterial
    {
        private enum State
        {
            InActive,
            FadingIn,
            Active,
            FadingOut
        }

        private static readonly float FADE_DURATION;
        private static readonly float PULSE_DURATION;
        private static readonly float PULSE_SCALER;

        public List<int> m_Handles;
        private Material m_Material;
        public int m_ActiveMaterialIndex;
        private State m_State = State.InActive;
        private float m_Timer;
        private bool m_Pulsing;
    }

    public Renderer m_TargetRenderer;

    private List<EffectMaterial> m_StatusEffectStack = new List<EffectMaterial>();
}
