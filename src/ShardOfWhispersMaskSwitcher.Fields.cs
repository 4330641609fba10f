using UnityEngine;

// The mask this switcher puts on.
public partial class ShardOfWhispersMaskSwitcher
{
	[SerializeField]
	private SoWMaskType m_MaskType;
}
