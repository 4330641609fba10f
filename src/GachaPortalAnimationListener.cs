/*
 * Forwards calls to m_PortalMenu, passing any prize item index through unchanged, so that the
 * portal menu can react to moments in its pull and swap sequence.
 */
using UnityEngine;

public partial class GachaPortalAnimationListener : MonoBehaviour {
	
	void	Start () {
	
	}
	

	void	Update () {
	
	}
	
	public void	HideItem (int index)
	{
		m_PortalMenu.HideSwapEffectCallbackForPrizeItem (index);
	}
	
	public void	ShowItem (int index)
	{
		m_PortalMenu.ShowSwapEffectCallbackForPrizeItem (index);
	}

	public void	RefreshItem (int index)
	{
		m_PortalMenu.RefreshPrizeItemDuringAnimation (index);
	}
	
	public void	ShowSingleReward ()
	{
		m_PortalMenu.ShowSinglePullReward ();
	}

	public void	ShowMultipleRewards ()
	{
		m_PortalMenu.ShowMultiplePullRewards ();
	}
	
	/// <summary>
	/// Tells the portal menu that the swap sequence is over, through RefreshFinished.
	/// </summary>
	public void	FinishedSwapAnimation ()
	{
		m_PortalMenu.RefreshFinished ();
	}
	
	public void ChangeBG(int index)
	{
	}
}
