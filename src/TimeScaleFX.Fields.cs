using UnityEngine;

// A slow-motion (or fast) moment: the time scale it eases to after its delay, for how long, whether
// the sound slows too, and the curve of the ease over the duration (by default the full change for
// the whole duration, as SpawnTimeScaleFX makes it from code).
public partial class TimeScaleFX
{
    public float m_TimeScale = 1f;
    public float m_Delay;
    public float m_Duration;
    public bool m_affectAudio;
    public AnimationCurve m_TimeScaleCurve = AnimationCurve.Constant(0f, 1f, 1f);

    private float m_Timer;
    private int m_TimeEventHandle;
}
