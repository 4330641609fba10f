/*
 * Extends the hero window's loading step. After the base class loads the character, it shows the
 * character's two localized names joined and uppercased, a rarity label tinted with the rarity
 * colour, and a gem sprite chosen by rarity.
 */
using UnityEngine.UI;

public class DailyRewardsHeroWindow : HeroWindow
{
	public CameraViewportFromRectTransform m_HeroWindow;

	public Image m_ProgressBar;

	public Text m_ProgressText;

	public Text m_HeroNameText;

	public Text m_HeroRarityText;

	public SpriteSwapper m_HeroRarityGem;

	public TooltipButton m_RulesButton;

	private const string c_RarityGemName = "Gem_Big_0{0}";

	public override void LoadHero(GSCharacter character)
	{
		base.LoadHero(character);
		LocUtil.AssignText(m_HeroNameText, character.localizedDisplayName.ToUpper() + " " + character.localizedName.ToUpper());
		m_HeroRarityText.color = character.rarityColor;
		m_HeroRarityText.text = character.localizedRarityName.ToUpper();
		// The rarity number is appended to the gem prefix, so rarity 3 gives "Gem_Big_03".
		m_HeroRarityGem.SetSprite(string.Format(c_RarityGemName, character.rarity));
	}
}
