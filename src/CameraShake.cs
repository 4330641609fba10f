/*
 * Waits the stored delay, then asks the camera controller to shake once; the same delay is passed
 * on, so the controller waits it again.
 */
using UnityEngine;

public partial class CameraShake : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
        if (timer < -Core.Util.EPSILON)
        {
            return;
        }

        timer += Time.deltaTime;

        if (timer >= delay)
        {
            // A negative timer marks the shake as already fired, so later frames return early.
            timer = -1.0f;
            CameraMovementController.Instance().StartShake(strength, duration, delay);
        }
    }
}
