/*
 * Each LateUpdate, keeps a GameObject's position, rotation and optionally its flip sign in step
 * with a named bone of a SkeletonRenderer. Initialize caches the renderer's transform and
 * subscribes to its OnRebuild. A rebuild reruns Initialize, which clears the cached bone so the
 * next LateUpdate looks it up again.
 */
using UnityEngine;

namespace Spine.Unity {
	/// <summary>Sets a GameObject's transform to match a bone on a Spine skeleton.</summary>
	[ExecuteInEditMode]
	[AddComponentMenu("Spine/BoneFollower")]
	public partial class BoneFollower : MonoBehaviour {

		#region Inspector
		/// <summary>The SkeletonRenderer to use.</summary>
		public SkeletonRenderer SkeletonRenderer {
			get {
				return skeletonRenderer;
			}
			set {
				skeletonRenderer = value;
				Initialize();
			}
		}

		public void Awake () {
			if (initializeOnAwake) Initialize();
		}

        public void HandleRebuildRenderer (SkeletonRenderer skeletonRenderer) {
			Initialize();
		}

		public void Initialize () {
			bone = null;
			valid = skeletonRenderer != null && skeletonRenderer.valid;
			if (!valid)
				return;

			skeletonTransform = skeletonRenderer.transform;
			// Removing before adding keeps repeated Initialize calls from subscribing the handler
			// more than once.
			skeletonRenderer.OnRebuild -= HandleRebuildRenderer;
			skeletonRenderer.OnRebuild += HandleRebuildRenderer;
		}

		void OnDestroy () {
			if (skeletonRenderer != null)
				skeletonRenderer.OnRebuild -= HandleRebuildRenderer;
		}

		public void LateUpdate () {
			if (!valid) {
				Initialize();
				return;
			}

			if (bone == null) {
				if (string.IsNullOrEmpty(boneName)) return;
				bone = skeletonRenderer.skeleton.FindBone(boneName);
				// The bone stays null, so the lookup and this error repeat every frame until the
				// name resolves.
				if (bone == null) {
					Debug.LogError("Bone not found: " + boneName, this);
					return;
				}
			}

			var thisTransform = this.transform;
			// As a direct child of the skeleton, bone coordinates can be used as local coordinates
			// as they are; otherwise they are converted to world space through the skeleton
			// transform.
			if (thisTransform.parent == skeletonTransform) {
				thisTransform.localPosition = new Vector3(bone.worldX, bone.worldY, followZPosition ? 0f : thisTransform.localPosition.z);
				if (followBoneRotation)
					thisTransform.localRotation = Quaternion.Euler(0, 0, bone.WorldRotationX);
			} else {
				Vector3 targetWorldPosition = skeletonTransform.TransformPoint(new Vector3(bone.worldX, bone.worldY, 0f));
				if (!followZPosition)
					targetWorldPosition.z = thisTransform.position.z;
				thisTransform.position = targetWorldPosition;
				if (followBoneRotation) {
					Vector3 euler = skeletonTransform.rotation.eulerAngles;
					thisTransform.rotation = Quaternion.Euler(euler.x, euler.y, skeletonTransform.rotation.eulerAngles.z + bone.WorldRotationX);
				}
			}

			if (followSkeletonFlip) {
				// Exactly one of flipX and flipY mirrors the bone, so y is negated, while both
				// flips together give 1. The x and z scales are reset to 1.
				float scaleSignum = ((bone.skeleton.flipX && !bone.skeleton.flipY) || (bone.skeleton.flipY && !bone.skeleton.flipX)) ? -1f : 1f;
				thisTransform.localScale = new Vector3(1f, scaleSignum, 1f);
			}

		}

		#endregion

	}

}
