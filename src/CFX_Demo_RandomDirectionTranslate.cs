using UnityEngine;

public partial class CFX_Demo_RandomDirectionTranslate : MonoBehaviour
{
	private void Start()
	{
		// Components lie in 0..360, so before axis scaling the direction has no negative
		// component.
		dir = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f)).normalized;
		dir.Scale(axis);
		dir += baseDir;
	}
	
	private void Update()
	{
		transform.Translate(dir * speed * Time.deltaTime);
		if (gravity)
		{
			transform.Translate(Physics.gravity * Time.deltaTime);
		}
	}
}
