using UnityEngine.UI;

// The radial indicator that fills while the player holds on a character.
public partial class TargetSelectionManager
{
    public Image m_HoldIndicator;
}
