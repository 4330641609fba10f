using UnityEngine;
using UnityEngine.UI;

// The tooltip of a pet: the pet, its image, name, rarity, passive and stats, and the panel that
// zooms in at the tooltip's place.
public partial class PetTooltip
{
	private Pet m_Pet;
	private RectTransform m_RectTransform;

	public ZoopAnimation m_MainPanel;
	public SpriteSwapper m_PetImage;
	public Text m_PetNameText;
	public Text m_RarityText;
	public Text m_PassiveText;
	public Text m_StatText;
}
