/*
 * Enables or shows a UI object only when the current user's level reaches the unlock level for its
 * feature, or the reverse when opposite is set. The state is rechecked on enable and whenever
 * LevelManager reports a new level. Awake destroys the goDestroyArr objects if the feature is
 * already unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class PlayerLevelUnlock : MonoBehaviour {

	public bool ShouldBeEnabled()
	{
		int level = GSLevelUnlock.ByFeature(feature);
		// With no current user the feature counts as locked.
		bool isOpen = BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetLevel() >= level;
		if(opposite)
		{
			isOpen = !isOpen;
		}
		return isOpen;
	}

    private void UpdateState()
	{
		if(gameObject == null) return;

        // Game is even newer than before, so you CANNOT trust that TutorialStateManager will be initialized YET
        if (ShouldBeEnabled() && !UITutorialStateHandler.IsEnabled(gameObject))
        {
            return;
        }

		// Buttons are made non-interactable and stop catching raycasts instead of being hidden,
		// unless alwaysSetInactive is set.
		if (gameObject.GetComponent<Button>() != null && !alwaysSetInactive) {
			gameObject.GetComponent<Button>().interactable = ShouldBeEnabled();
			if (gameObject.GetComponent<Image>() != null)
			{
				gameObject.GetComponent<Image>().raycastTarget = ShouldBeEnabled();
			}
		} else {
			gameObject.SetActive(ShouldBeEnabled());
		}
	}

	private void Awake()
	{
		LevelManager.OnLevelUpdate += LevelUpdated;
		if(goDestroyArr != null && ShouldBeEnabled())
		{
			for(int i = 0; i < goDestroyArr.Length; i++)
			{
				if(goDestroyArr[i] != null) Destroy(goDestroyArr[i]);
			}
			goDestroyArr = null;
		}
	}
	private void LevelUpdated(bool newLevel)
	{
		if(newLevel)
		{
			UpdateState();
		}
	}

	private void OnDestroy()
	{
		LevelManager.OnLevelUpdate -= LevelUpdated;
	}

	private void OnEnable()
	{
        UpdateState();
    }

}
