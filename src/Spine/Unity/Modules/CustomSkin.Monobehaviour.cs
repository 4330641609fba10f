/*
 * At Start, builds a skin by copying attachments found by path in skinSource into the skeleton's
 * target slots under new attachment names, then applies that skin.
 */
using UnityEngine;
using Spine;

namespace Spine.Unity.Modules {
	public partial class CustomSkin : MonoBehaviour {
		[System.Serializable]
		public partial class SkinPair {

		}

		void Start () {
			skeletonRenderer = GetComponent<SkeletonRenderer>();
			var skeleton = skeletonRenderer.skeleton;

			customSkin = new Skin("CustomSkin");
			foreach (var s in skinItems) {
				var a = SpineAttachment.GetAttachment(s.sourceAttachmentPath, skinSource);
				customSkin.AddAttachment(skeleton.FindSlotIndex(s.targetSlot), s.targetAttachment, a);
			}
			skeleton.SetSkin(customSkin);
		}

	}

}
