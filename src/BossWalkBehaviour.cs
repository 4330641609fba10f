/*
 * Passes this object's stored shake strength, duration and delay to the camera controller.
 */
using UnityEngine;

public partial class BossWalkBehaviour : MonoBehaviour
{
    public void StartShake()
    {
        CameraMovementController.Instance().StartShake(mStrength, mDuration, mDelay);
    }
}
