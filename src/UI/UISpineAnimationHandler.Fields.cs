using Spine.Unity;
using UnityEngine;

namespace UI
{
	// The serialized settings and runtime state of UISpineAnimationHandler (its methods are in
	// UISpineAnimationHandler.cs).
	public partial class UISpineAnimationHandler
	{
		[SerializeField]
		private SkeletonGraphic m_Target;
		public string m_AnimationName;
		public string m_SkinName;
		[SerializeField]
		private bool m_Loop;

		private float m_ContentDuration;
		private int m_InstanceID;
		private int m_BurnedFrames;
	}
}
