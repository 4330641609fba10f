/*
 * Spawns a one-shot Spine "Smoke" animation under this pet and later destroys it; both methods
 * share the loading and removed flags and the stored SkeletonGraphic, which removeSmoke needs
 * before it has anything to destroy.
 */
using UnityEngine;
using Spine.Unity;

public partial class PetEquip : MonoBehaviour
{
	public void playSmoke()
    {
        if(loadingSmoke)
        {// Don't start the spawn when it is already loading
            return;
        }
        // Clears any earlier remove request so it does not carry over to this spawn.
        removedSmoke = false;
        loadingSmoke = true;

        GameObject smokePrefab;
        smokePrefab = DMBundleUtil.LoadAsset<GameObject>("UI_PetUpgrade");
        if(smokePrefab != null)
        {
            var go = UnityEngine.Object.Instantiate(smokePrefab);
            // Kept inactive until parenting, transform and first animation frame are set below.
            go.SetActive(false);
            go.transform.SetParent(this.transform);
            // As first sibling it draws behind the pet's other UI children.
            go.transform.SetAsFirstSibling();
            go.transform.localScale = UnityEngine.Vector3.one * 5f;
            go.transform.localPosition = new Vector3(-15f, 30f, 0f);
            go.transform.rotation = UnityEngine.Quaternion.identity;
            this.smokeSkeletonGraphic = go.GetComponentInChildren<SkeletonGraphic>();
            this.smokeSkeletonGraphic.AnimationState.SetAnimation(0, "Smoke", false);
            // Update(0) applies the animation's first pose without advancing time.
            this.smokeSkeletonGraphic.Update(0);

            go.SetActive(true);
        }
        else
        {
            global::UnityEngine.Debug.LogError( "PetEquip.playSmoke() Pet didn't load properly"  );
        }
        // Reset on both paths, including when the asset failed to load.
        loadingSmoke = false;
	}
	
	public void removeSmoke()
    {
        if(loadingSmoke)
        {// Smoke skeleton is still loading
            removedSmoke = true;
        }
        if(smokeSkeletonGraphic == null)
        {// Already removed or didn't exist.
            return;
        }
        UnityEngine.Object.Destroy(smokeSkeletonGraphic.gameObject);
        // Clearing the reference makes a repeated call return early at the null check.
        this.smokeSkeletonGraphic = null;
	} // removeSmoke
	
}
