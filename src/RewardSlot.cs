using UnityEngine;
using UnityEngine.UI;

// A reward shown at the end of a pvp battle: its image, name and quantity.
public class RewardSlot : MonoBehaviour
{
	public SpriteSwapper m_RewardImage;
	public Text m_RewardText;
	public Text m_QuantityText;
}
