using UnityEngine.UI;

// The damage dealt to a raid boss this battle, counting up to each new total.
public partial class DamageCounter
{
	public Text m_DamageCounterText;

	private int m_CurrentDamage;
	private int m_FromDamage;
	private int m_ToDamage;
	private bool m_Animating;
	private float m_AnimationTimer;
}
