/*
 * Shows a checkmark for each finished placement match and tweens every mark from lastShowProgress
 * onward; for example, progress 2 shows indexes 0 and 1.
 */
using UnityEngine;

public partial class menu_PvpPlacementMatches : MonoBehaviour
{
	public void Setup(int progress, int lastShowProgress)
	{
		for (int i = 0; i < Checkmarks.Length; i++)
		{
			Checkmarks[i].gameObject.SetActive(progress - 1 >= i);
			if (i >= lastShowProgress)
			{
				TweenTrophy(Checkmarks[i]);
			}
		}
	}
}
