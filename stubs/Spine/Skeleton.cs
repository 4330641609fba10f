// Stands in for the Spine runtime's skeleton and its data (Spine): the skin that is set, and the
// animations asked for by name (with no data shipped, each lasts Animation.DefaultDuration); a
// skeleton has no slots to find.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class SkeletonData
    {
        readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();

        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) return null;
            if (!animations.TryGetValue(animationName, out var a))
                animations[animationName] = a = new Animation(animationName, Animation.DefaultDuration);
            return a;
        }
    }

    public class Skin
    {
        public string Name { get; }
        public Skin(string name) { Name = name; }
    }

    public class Attachment { }

    public class Slot
    {
        public float R = 1f, G = 1f, B = 1f, A = 1f;
        public Attachment Attachment { get; set; }
    }

    public class Skeleton
    {
        public SkeletonData Data { get; }
        public Skin Skin { get; private set; }

        public Skeleton(SkeletonData data) { Data = data; }

        public void SetSkin(string skinName) => Skin = new Skin(skinName);

        public void SetToSetupPose() { }

        public Slot FindSlot(string slotName) => null;
    }
}
