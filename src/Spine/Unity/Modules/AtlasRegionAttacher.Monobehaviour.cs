/*
 * Replaces slot attachments with region attachments built from an atlas each time the
 * SkeletonRenderer on the same GameObject rebuilds its skeleton, so the swaps survive rebuilds.
 */
using UnityEngine;
using Spine;

namespace Spine.Unity.Modules {
	public partial class AtlasRegionAttacher : MonoBehaviour {
		[System.Serializable]
		public partial class SlotRegionPair {

		}

		void Awake () {
			GetComponent<SkeletonRenderer>().OnRebuild += Apply;
		}

		void Apply (SkeletonRenderer skeletonRenderer) {
			atlas = atlasAsset.GetAtlas();
			var attachmentLoader = new AtlasAttachmentLoader(atlas);
			float scale = skeletonRenderer.skeletonDataAsset.scale;
			foreach (SlotRegionPair pair in attachments) {
				var regionAttachment = attachmentLoader.NewRegionAttachment(null, pair.region, pair.region);
				// Each attachment is sized from the region's original size times the skeleton data
				// scale, and UpdateOffset then recomputes its vertex offsets from that new size.
				regionAttachment.Width = regionAttachment.RegionOriginalWidth * scale;
				regionAttachment.Height = regionAttachment.RegionOriginalHeight * scale;
				regionAttachment.SetColor(new Color(1,1,1,1));
				regionAttachment.UpdateOffset();
				var targetSlot = skeletonRenderer.skeleton.FindSlot(pair.slot);
				targetSlot.Attachment = regionAttachment;
			}
		}

	}
}
