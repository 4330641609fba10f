// Stands in for Spine's Unity components (Spine.Unity): SkeletonRenderer, SkeletonAnimation and
// SkeletonGraphic draw nothing; they keep the skeleton, skin, animation and time scale that the code
// sets and run their animation state on the engine stand-in's frames. With no skeleton data shipped,
// each skeleton starts from empty data (a SkeletonGraphic's from the clips of its prefab data).
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonRenderer : MonoBehaviour
    {
        public delegate void SkeletonRendererDelegate(SkeletonRenderer skeletonRenderer);
        public event SkeletonRendererDelegate OnRebuild;

        public string initialSkinName = "default";
        public Skeleton skeleton;
        internal bool valid;

        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }

        public virtual void Awake() => Initialize(false);

        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            skeleton = new Skeleton(new SkeletonData());
            if (!string.IsNullOrEmpty(initialSkinName)) skeleton.SetSkin(initialSkinName);
            valid = true;
            OnRebuild?.Invoke(this);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public Spine.AnimationState state;
        public bool loop;
        public float timeScale = 1f;
        string animationName;

        public Spine.AnimationState AnimationState { get { Initialize(false); return state; } }

        // Setting the name starts that animation on track 0 at once.
        public string AnimationName
        {
            get => valid ? state.GetCurrent(0)?.animation.name : animationName;
            set
            {
                animationName = value;
                if (valid && !string.IsNullOrEmpty(value)) state.SetAnimation(0, value, loop);
            }
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            state = new Spine.AnimationState(new SkeletonData());
            base.Initialize(overwrite);
            if (!string.IsNullOrEmpty(animationName)) state.SetAnimation(0, animationName, loop);
        }

        // Builds the skeleton and its animation state again from the start.
        public void Reset() => Initialize(true);

        void Update()
        {
            if (valid) state.Update(Time.deltaTime * timeScale);
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        // The animations of its skeleton data, as prefab data gives them: a name, its length and the names of its
        // timeline's events ("m_Clips": [{"name": "A", "length": 1, "events": ["E"]}]).
        [System.Serializable] public class Clip { public string name = ""; public float length = 1f; public string[] events = new string[0]; }
        public Clip[] m_Clips = new Clip[0];
        public string initialSkinName = "default";
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;

        Skeleton skeleton;
        Spine.AnimationState state;

        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }
        public SkeletonData SkeletonData => Skeleton.data;
        public Spine.AnimationState AnimationState { get { Initialize(false); return state; } }

        public void Initialize(bool overwrite)
        {
            if (state != null && !overwrite) return;
            skeleton = new Skeleton(new SkeletonData(m_Clips));
            if (!string.IsNullOrEmpty(initialSkinName)) skeleton.SetSkin(initialSkinName);
            state = new Spine.AnimationState(skeleton.data);
            if (!string.IsNullOrEmpty(startingAnimation)) state.SetAnimation(0, startingAnimation, startingLoop);
        }

        // Built on first use; until then there is no animation to run.
        public virtual void Update()
        {
            if (!freeze) Update(Time.deltaTime);
        }

        public virtual void Update(float deltaTime)
        {
            if (state != null) state.Update(deltaTime * timeScale);
        }
    }
}
