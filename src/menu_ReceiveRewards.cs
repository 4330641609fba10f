/*
 * Plays a reward reveal for a list of item IDs. The static coroutine opens the rewards menu and
 * polls each frame, for up to about five seconds, until the instance can be found, then yields to
 * its sequence. For each item, the sprite zooms in and the claim animation restarts. After the
 * last item the menu destroys its own game object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UnityEngine;

public partial class menu_ReceiveRewards : GameMenu, IGameMenu
{
	public static IEnumerator StartRewardSequence(List<int> itemIDs)
	{
		// A null or empty list opens no menu.
		if (itemIDs != null && itemIDs.Count > 0)
		{
			VillageManager.Instance.OpenMenu<menu_ReceiveRewards>(VillageManager.MenuType.Menu_ReceiveRewards, null);
			menu_ReceiveRewards recRewardMenu = null;
			float maxWaitTime = 5f;
			while (recRewardMenu == null && maxWaitTime > 0f)
			{
				maxWaitTime -= Time.deltaTime;
				recRewardMenu = VillageManager.TryGetMenu<menu_ReceiveRewards>();
				yield return null;
			}
			if (recRewardMenu != null)
			{
				// If the menu never appeared within the wait, the sequence is skipped without any
				// message.
				yield return recRewardMenu.DoRewardSequence(itemIDs);
			}
		}
		yield return null;
	}

	private IEnumerator DoRewardSequence(List<int> rewardItemIDs)
	{
		rewardClaimSection.SetActive(true);
		for (int i = 0; i < rewardItemIDs.Count; i++)
		{
			claimAvatar.gameObject.SetActive(true);
			claimAvatarZoop.gameObject.SetActive(true);
			GSItem gsItem = ItemDB.GetItem(rewardItemIDs[i]);
			if (!string.IsNullOrEmpty(gsItem.img))
			{
				claimAvatar.SetSprite(gsItem.img, true);
			}
			// This catches items whose img is empty or whose sprite failed to load; the error is
			// logged and the sequence carries on.
			if (claimAvatar.myImg.sprite == null)
			{
				Debug.LogError(string.Format("menu_ReceiveRewards.DoRewardSequence: Item with ID {0} has an invalid img {1}.", gsItem.ID, gsItem.img));
			}
			claimAvatarZoop.GetComponent<RectTransform>().localScale = new Vector3(0.3f, 0.3f, 1f);
			ZoopAnimation.StartZoop(claimAvatarZoop.gameObject, true);
			yield return new WaitForSeconds(0.4f);
			claimAnim.Stop(true);
			claimAnim.Play(true);
			WaitForSeconds waitTime = new WaitForSeconds(0.17f);
			yield return waitTime;
			claimAvatarZoop.gameObject.SetActive(false);
			// The 0.3 s gap is skipped after the last item, so each item takes 0.87 s except the
			// last, which takes 0.57 s before the final 0.6 s pause.
			if (i + 1 >= rewardItemIDs.Count)
			{
				continue;
			}
			waitTime = new WaitForSeconds(0.3f);
			yield return waitTime;
		}
		yield return new WaitForSeconds(0.6f);
		UnityEngine.Object.Destroy(base.gameObject);
		yield return null;
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}
}
