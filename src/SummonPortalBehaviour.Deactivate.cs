using DG.Tweening;
using UnityEngine;

// Leaving the summoner: undoes Activate. The camera goes back to the pose captured at Start, the
// dark background and the portal are hidden, the village's summoning stone and summon alert show
// again, and the portal is back on its idle loop for the next Activate.
public partial class SummonPortalBehaviour
{
	public void Deactivate()
	{
		mCameraAnimationTimer = 0.0f;

		VillageManager.Instance.villageCamera.transform.DOMove(mainCameraDefaultPos, 0.5f);
		VillageManager.Instance.villageCamera.transform.DORotate(mainCameraDefaultEulers, 0.5f);

		VillageManager.Instance.m_DarkSummonBG.SetActive(false);

		if (VillageManager.Instance.m_assetHandler.m_EnvironmentManager != null)
		{
			VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_SummoningStone.SetActive(true);
		}

		if (VillageManager.Instance.m_SummonAlertKey != null)
		{
			VillageManager.Instance.m_SummonAlertKey.SetShowable(true);
		}

		if (mActiveObject != null)
		{
			mActiveObject.SetActive(false);
		}
		if (mIdleObject != null)
		{
			mIdleObject.SetActive(true);
		}

		gameObject.SetActive(false);
	}
}
