using Spine;
using Spine.Unity;
using UnityEngine;

// The spine animation and slot whose colour tints this UI, and whether only the alpha is taken.
public partial class UITintFromSlot
{
	[SerializeField]
	private SkeletonAnimation m_SkeletonAnimation;
	[SerializeField]
	private string m_SlotName;
	[SerializeField]
	private bool m_AlphaOnly;

	private Slot m_Slot;
	private UITintable m_TintHandler;
}
