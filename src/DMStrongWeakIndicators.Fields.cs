using UnityEngine;

// The markers that show a character is strong or weak against the selected skill's caster.
public partial class DMStrongWeakIndicators
{
    public GameObject m_StrongIndicator;
    public GameObject m_WeakIndicator;
}
