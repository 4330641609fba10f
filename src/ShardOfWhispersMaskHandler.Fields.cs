using UnityEngine;

// The Shard of Whispers' masks: one root per mask (in SoWMaskType order) with its animator, the face
// bone they fly to and from along an arc, the curves and duration of the flight, and which mask is
// worn, asked for and being switched.
public partial class ShardOfWhispersMaskHandler
{
    private static readonly int ANIMATOR_TRIGGER_MASKIN;
    private static readonly int ANIMATOR_TRIGGER_MASKOUT;

    public Transform[] m_MaskRoots = new Transform[0];
    public Transform m_FaceBone;
    public AnimationCurve m_AnimateInCurve;
    public AnimationCurve m_AnimateOutCurve;
    public float m_AnimationDuration;
    public float m_ArcHeight;
    public float m_ArcApex;
    public float m_ArcFocusHeight;

    public SoWMaskType m_SetMaskType = SoWMaskType.None;

    private Animator[] m_MaskAnimators = new Animator[0];
    private Vector3[] m_OriginPositions = new Vector3[0];
    private Vector3[] m_ArcNormals = new Vector3[0];
    private SoWMaskType m_CurrentMaskType = SoWMaskType.None;
    private SoWMaskType m_PreviousType = SoWMaskType.None;
    private bool m_SwitchingMasks;
    private float m_Timer;
}
