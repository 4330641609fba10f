using UnityEngine;
using UnityEngine.UI;

// One stat line of the hero profile: the hero and pet whose bonuses it adds, the stat it shows and
// how (multiplier and suffix), and its tooltip.
public partial class listItem_HeroInfoStat
{
	private Character m_Character;
	private Pet m_Pet;
	private float m_BaseValue;
	private Button m_Button;

	public PetStatType m_PetStatType;
	public float m_DisplayMultiplier = 1f;
	public string m_DisplaySuffix;
	public string m_TooltipID;
	public Text m_StatText;
}
