// How hard, how long and how late the camera shakes with the boss's steps.
public partial class BossWalkBehaviour
{
    public float mStrength;
    public float mDuration;
    public float mDelay;
}
