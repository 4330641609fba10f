using UnityEngine;

// The idle-break animations of battle characters (a state machine behaviour on their animators).
// Intros and tap tests turn them all off while they run.
public class IdleBreak : StateMachineBehaviour
{
    public static bool s_IdleBreaksOff;
}
