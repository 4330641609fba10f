/*
 * Before the attached camera renders, clears the depth buffer but not the color.
 */
using UnityEngine;

public class GLAutoClear : MonoBehaviour 
{
	void OnPreRender()
	{
		GL.Clear(true, false, Color.red);
	}

}
