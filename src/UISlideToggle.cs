/*
 * Moves the object to one of two stored world positions, either instantly with SetPosition or with
 * a 0.3-second DOTween move with SetTarget.
 */
using UnityEngine;
using DG.Tweening;

public partial class UISlideToggle : MonoBehaviour
{
	public void SetPosition( slideTarget pos )
	{
		if( pos == slideTarget.to1 )
		{
			gameObject.transform.position = m_Pos1;
		}
		if (pos == slideTarget.to2)
		{
			gameObject.transform.position = m_Pos2;
		}
	}
	
	public void SetTarget( slideTarget sTarget )
	{	
		if( sTarget == slideTarget.to1 )
		{
			gameObject.transform.DOMove(m_Pos1, 0.3f);
		}
		if (sTarget == slideTarget.to2)
		{
			gameObject.transform.DOMove(m_Pos2, 0.3f);
		}
	}
	
}
