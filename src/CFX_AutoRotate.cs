using UnityEngine;

/// <summary>
/// Adjustable automatic rotation around Euler axes
/// </summary>
public class CFX_AutoRotate : MonoBehaviour
{
    /// <summary>
    /// Euler rotation speed to apply.
    /// </summary>
    public Vector3 rotation;
    /// <summary>
    /// rotation is in degrees per second for each axis.
    /// </summary>
    public Space space = Space.Self;
	
    public void ReverseRotationDirection()
    {
        this.rotation *= -1;
    }

    public void IncreaseSpeed(float amount)
    {
        // Adds speed along the current direction. For example (0,30,0) with amount 10 gives
        // (0,40,0). A negative amount slows it down, and a zero rotation stays zero.
        this.rotation += this.rotation.normalized * amount;
    }

	// Update is called once per frame
	void Update ()
    {
        if (this.space == Space.Self)
        {
            // Scaling by deltaTime keeps the speed independent of the frame rate.
            this.transform.localRotation *= Quaternion.Euler(this.rotation * Time.deltaTime);
        }
        else if (this.space == Space.World)
        {
            this.transform.rotation *= Quaternion.Euler(this.rotation * Time.deltaTime);
        }
	}
}
