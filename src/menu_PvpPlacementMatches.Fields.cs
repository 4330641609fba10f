using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// The placement match track's newly earned checkmark: it grows into place from nothing.
public partial class menu_PvpPlacementMatches
{
	[SerializeField] private float m_TrophyTweenDuration;

	private void TweenTrophy(Image checkmark)
	{
		checkmark.transform.localScale = Vector3.zero;
		checkmark.transform.DOScale(Vector3.one, m_TrophyTweenDuration);
	}
}
