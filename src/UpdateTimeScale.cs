/*
 * On entering the state, starts a TimeScaleManager time event with the animator's "timeScale"
 * float and keeps its handle. On exit, it ends that event only if resetTimeScaleOnStateExit is
 * set.
 */
using UnityEngine;
using Core;

public class UpdateTimeScale : StateMachineBehaviour {
    [SerializeField]
    private bool resetTimeScaleOnStateExit = true;

    /// <summary>
    /// Holds INVALID_HANDLE until the first state entry.
    /// </summary>
    private int m_TimeEventHandle = TimeScaleManager.INVALID_HANDLE;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_TimeEventHandle = TimeScaleManager.StartTimeEvent(animator.GetFloat("timeScale"), false);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The time event ends on exit when resetTimeScaleOnStateExit is set.
        if (resetTimeScaleOnStateExit)
            TimeScaleManager.EndTimeEvent(m_TimeEventHandle);
    }
}
