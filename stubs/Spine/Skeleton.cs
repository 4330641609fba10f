// Stands in for the Spine runtime's skeleton and its data (Spine): the skin that is set, and the
// animations asked for by name (those that prefab data gives, with their length and events; any other lasts
// Animation.DefaultDuration); a
// skeleton has no slots to find, so Slot and Attachment are only the types the code names.
using System.Collections.Generic;

namespace Spine
{
    public class SkeletonData
    {
        readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();

        public SkeletonData() { }

        // The animations that the skeleton's data asset holds, as prefab data gives them (SkeletonGraphic's m_Clips).
        internal SkeletonData(Unity.SkeletonGraphic.Clip[] clips)
        {
            foreach (var c in clips) animations[c.name] = new Animation(c.name, c.length) { events = c.events };
        }

        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) return null;
            if (!animations.TryGetValue(animationName, out var a))
                animations[animationName] = a = new Animation(animationName, Animation.DefaultDuration);
            return a;
        }
    }

    public class Attachment { }

    public class Slot
    {
        public float R = 1f, G = 1f, B = 1f, A = 1f;
        public Attachment Attachment { get; }
    }

    public class Skeleton
    {
        internal readonly SkeletonData data;
        internal string skinName;

        public Skeleton(SkeletonData data) { this.data = data; }

        public void SetSkin(string skinName) => this.skinName = skinName;

        public void SetToSetupPose() { }

        public Slot FindSlot(string slotName) => null;
    }
}
