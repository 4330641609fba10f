using UnityEngine;

// The mask an action puts on the Shard of Whispers before it plays.
public partial class ShardOfWhispersMaskSwitcher
{
    public SoWMaskType m_MaskType = SoWMaskType.None;
}
