using Core;
using UnityEngine;

// A boss's intro: where and how the boss stands for it, the cutscene it plays, the addons spawned
// as it enters and exits, the delays around it, and where it stands now.
public partial class IntroController
{
    public partial class ActionSingleAddon
    {
        public enum Timing
        {
            OnEnter,
            OnExit
        }

        public ActionBasicAddon m_AddonPrefab;
        public Timing m_Timing;
        public float m_Delay;
        public Vector3 m_Position;
        public Vector3 m_Rotation;
        public bool m_Started;
    }

    public Vector3 m_IntroPosition;
    public Vector3 m_IntroRotation;
    public Vector3 m_IntroGlobalMoveScale = Vector3.one;
    public bool m_UnMirroredIntro;
    public CutScene2 m_CutScenePrefab;
    public ActionSingleAddon[] m_Addons = new ActionSingleAddon[0];
    public float m_ExitDelay;
    public float m_DurationAfterExit;
    public float m_NamePlateDelay;

    private BattleChar m_BattleChar;
    private Transform m_AnimatorTransform;
    private Transform m_GlobalMove;
    private SimpleTransform m_PreviousOrientation;
    private Vector3 m_PreviousScale;
    private Vector3 m_PreviousGlobalMoveScale;
    private CutScene2 m_ActiveCutscene;
    private bool m_StartedIntro;
    private bool m_EnteredIntro;
    private bool m_ExitedIntro;
    private int m_EnterFramesBurned;
    private int m_ExitFramesBurned;
    private float m_Timer;
    private float m_TimeOfExit;
}
