/*
 * A Unity component whose Start method runs no code at startup.
 */
using UnityEngine;

public class AnimReplacementTester : MonoBehaviour 
{
	void Start () 
	{
	}
}
