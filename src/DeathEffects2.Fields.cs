using UnityEngine;

// How a character dies on screen: the fades and dissolves on its renderers and the effect spawned
// at its death (prefab, parent, offset and delay), and where the death stands.
public partial class DeathEffects2
{
    public partial class Fade
    {
        public FadeBehaviour.FadeTarget m_Target;
        public FadeBehaviour.FadeDetails m_Details;
    }

    public partial class Dissolve
    {
        public Renderer m_Renderer;
        public float m_Delay;
        public float m_Duration;

        private bool m_IsDissolving;
        private bool m_Reverse;
        private float m_Timer;
    }

    public Fade[] m_Fades = new Fade[0];
    public Dissolve[] m_Dissolves = new Dissolve[0];
    public GameObject mDeathFXPrefab;
    public Transform mDeathFXParent;
    public Vector3 mDeathFXOffset;
    public float mDeathFXDelay;

    private GameObject mDeathFX;
    private bool mDead;
    private bool mTriggeredDeathFX;
    private float mDeathTimer;
}
