using UnityEngine;

public class WaitForAnimation : StateMachineBehaviour
{
    /// <summary>
    /// Shared flag across all instances; any state can start or end the wait for everyone.
    /// </summary>
    public static bool waiting = false;

    private float elapsedTime = 0;

    [SerializeField]
    private bool startWaitOnStateEnter = true;
    [SerializeField]
    private bool endWaitOnStateExit = true;

    // Time to wait in seconds.
    [SerializeField]
    private float maxWaitTime = 2.0f;


    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    private void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // A maxWaitTime of zero or less disables the timeout, so only state exit ends the wait.
        if (!waiting || maxWaitTime <= 0)
        {
            return;
        }

        // elapsedTime is reset in OnStateEnter, so each entry times its own wait.
        elapsedTime = elapsedTime + Time.deltaTime;

        // Ends the wait at the cap or, for a non-looping clip, once its length has passed.
        if (elapsedTime > maxWaitTime || 
            (animatorStateInfo.loop == false && elapsedTime > animatorStateInfo.length))
        {
            waiting = false;
        }
    }

    private void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        if (endWaitOnStateExit)
        {
            waiting = false;
        }
    }

    private void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        elapsedTime = 0;
        if (startWaitOnStateEnter)
        {
            waiting = true;
        }
    }
}
