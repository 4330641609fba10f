/*
 * Shows checkmarks for completed placement matches and tweens every checkmark at or past
 * lastShowProgress.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public partial class menu_PvpPlacementMatches : MonoBehaviour
{
	[SerializeField] private Image[] Checkmarks;

	public void Setup(int progress, int lastShowProgress)
	{
		for( int i=0; i<Checkmarks.Length; i++ )
		{
			// progress counts from 1, so progress 2 shows indices 0 and 1.
			Checkmarks[i].gameObject.SetActive(progress - 1 >= i);
			if (i >= lastShowProgress)
				TweenTrophy(Checkmarks[i]);
		}
	}
}
