using UnityEngine;

public partial class CFX_AutoRotate : MonoBehaviour
{
	public void ReverseRotationDirection()
	{
		rotation *= -1f;
	}
	
	public void IncreaseSpeed(float amount)
	{
		// The zero vector normalizes to zero, so a stopped rotation cannot be sped up here.
		rotation += rotation.normalized * amount;
	}
	
	private void Update()
    {
		if (space == Space.Self)
		{
            transform.localRotation *= Quaternion.Euler(rotation * Time.deltaTime);
        }
		else
        if (space == Space.World)
		{
			transform.rotation *= Quaternion.Euler(rotation * Time.deltaTime);
		}
	}
}
