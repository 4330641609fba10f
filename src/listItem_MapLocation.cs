/*
 * Shows one island entry on the map list, with a name, a level requirement, a star rating and a
 * lock state. Setup loads the island prefab by name from an asset bundle and caches its Spine
 * SkeletonGraphic. SetDarkened, Lock and Unlock then tint, freeze and switch that graphic's
 * animation. PlayUnlockAnim runs a timed coroutine that darkens the island, flashes the unlock
 * effect, reveals the island and finally clears the map's island-unlock flag.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;

[System.Serializable]
public partial class ListItem_MapLocation : MonoBehaviour
{
	public void Setup(menu_Map.MapLocation mapLocation)
	{
		m_NameText.text = mapLocation.m_LocationName.ToUpper();
		m_LevelText.text = string.Format("  " + I2.Loc.ScriptLocalization.TXT_UI_Generic_Level.ToUpper() + "  {0}+", mapLocation.m_LevelRequirement);

		string islandPrefabName = mapLocation.m_IslandPrefabName;
		gameObject.name = "ListItem_" + mapLocation.m_IslandPrefabName;
		GameObject loadedGameObject = DMBundleUtil.LoadAsset<GameObject>(islandPrefabName);
		if (loadedGameObject != null)
		{
			GameObject newInstance = Instantiate(loadedGameObject);
			// Parenting with worldPositionStays false, followed by a reset of the local transform,
			// places the island exactly at the parent's origin at unit scale.
			newInstance.transform.SetParent(m_IslandParent, false);
			newInstance.transform.localPosition = Vector3.zero;
			newInstance.transform.localRotation = Quaternion.identity;
			newInstance.transform.localScale = Vector3.one;
			// the island also has SkeletonAnimations so we look for ones that are embedded inside
			islandSkeletonGraphic = newInstance.GetComponentInChildren<SkeletonGraphic>();

			// Applies the darkened state stored before the island existed, so a SetDarkened call
			// made before Setup still takes effect.
			SetDarkened(m_Darkened);
		}
		else
			Debug.LogError(string.Format("prefab not found: {0}", islandPrefabName));
	}

	void OnDisabled()
	{
		unlockFX = null;
		islandSkeletonGraphic = null;
	}

	// amount between 0.0f - m_StarImages.Length
	public void FillStars(float amount)
	{
		for (int i = 0; i < m_StarImages.Length; ++i)
		{
			// Each star takes the part of amount above its index. With 3 stars and amount 2.5, the
			// fills are 1, 1 and 0.5.
			m_StarImages[i].fillAmount = Mathf.Clamp01(amount - i);
		}
	}

	public void SetParticleEffectsActive(bool active)
	{
		// Pause, not Stop, lets particles resume where they were. Only the effects found on active
		// children at call time are affected.
		ParticleSystem[] particleEffects = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem ps in particleEffects)
		{
			if (active)
			{
				ps.Play();
			}
			else
			{
				ps.Pause();
			}
		}
	}

	public void PlayUnlockAnim()
	{
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_world_unlock");
		StartCoroutine(unlockGraphicSequence());
	}

	public void SetDarkened(bool darkened)
	{
		m_Darkened = darkened;
		if (islandSkeletonGraphic != null)
		{
			// A darkened island is frozen and tinted fully black.
			islandSkeletonGraphic.freeze = darkened;

			islandSkeletonGraphic.color = darkened ? Color.black : Color.white;

			// won't be able to visually see the current animation state due to the tint so just always set the state
			if (darkened)
				Lock();
			else
				Unlock();
		}
	}

	IEnumerator unlockGraphicSequence()
	{
		// The sequence lasts 1.15 seconds in all: darkened for 0.15 seconds, then the effect
		// shows, the island is revealed 0.3 seconds later, and the effect hides after another 0.7
		// seconds.
		SetDarkened(true);
		yield return new WaitForSeconds(0.15f);
		unlockFX.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.3f);
		SetDarkened(false);

		yield return new WaitForSeconds(0.7f);
		unlockFX.gameObject.SetActive(false);
		// Clears the map-wide flag so the map knows the unlock sequence has finished.
		menu_Map.s_PlayingIslandUnlockSequence = false;
		yield return null;
	}

	public void Lock()
	{
		m_LockedImage.gameObject.SetActive(true);
		// Searches the island parent again instead of using the cached graphic, so this also works
		// when called directly.
		SkeletonGraphic graphic = m_IslandParent.GetComponentInChildren<SkeletonGraphic>();
		if (graphic != null)
			graphic.AnimationState.SetAnimation(0, "Locked", true);
	}

	public void Unlock()
	{
		m_LockedImage.gameObject.SetActive(false);
		SkeletonGraphic graphic = m_IslandParent.GetComponentInChildren<SkeletonGraphic>();
		if (graphic != null)
			graphic.AnimationState.SetAnimation(0, "Unlocked", true);
	}
}
