/*
 * On screens up to about 4:3 (width/height under 1.34), narrows the panel's preferred layout width
 * at startup.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class BossOverheadPanel : MonoBehaviour
{
	private void Start()
	{
		float aspect = (float)Screen.width / (float)Screen.height;
		if (aspect < 1.34f)
		{
			LayoutElement layout = GetComponent<LayoutElement>();
			layout.preferredWidth = 521f;
		}
	}
}
