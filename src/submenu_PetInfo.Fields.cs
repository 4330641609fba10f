/*
 * Holds one pet's info panel: the pet and its hero, the collection menu, queued pet ids to sell,
 * an upgrade count and flags for upgrade and unequip. Public fields set in the Inspector cover
 * texts, images, animator, three stat bars, tooltips, tutorial targets and the equip, unequip,
 * sell and upgrade buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The info panel of one pet: its texts, image, model and stat bars, the equip, unequip, sell and
// upgrade buttons, and the sales and upgrades queued for the server.
public partial class submenu_PetInfo
{
	private Pet m_Pet;
	private Character m_Character;
	/// <summary>
	/// Private and not serialized, unlike the public m_HeroMenu of the same type.
	/// </summary>
	private menu_HeroCollections m_HeroCollectionMenu;
	/// <summary>
	/// Starts empty, not null, so ids can be added before anything assigns it.
	/// </summary>
	private List<int> m_PetsToSell = new List<int>();
	private int m_NumUpgrades;
	private bool m_Upgradable;
	private bool m_UnequipPending;

	public GameObject m_TutorialTargetUpgrade;
	public GameObject m_TutorialTargetEquip;
	public menu_HeroCollections m_HeroMenu;
	public submenu_Pets m_PetMenu;
	public GameObject m_SkillPopupReference;
	public GameObject m_PetInfoContainer;
	public GameObject m_NoPetInfoContainer;
	public GameObject m_EquippedHeroContainer;
	public Text m_EquippedHeroText;
	public Text m_PetNameText;
	public SpriteSwapper m_PetImage;
	public Transform m_PetAnimationParent;
	public Animator m_PetAnimator;
	public Text m_PassiveDescriptionText;
	public Text m_RarityText;
	public SpriteSwapper m_RarityGem;
	public Text m_LevelText;
	public submenu_PetInfoStatBar m_Stat1;
	public submenu_PetInfoStatBar m_Stat2;
	public submenu_PetInfoStatBar m_Stat3;
	public ContextualTooltip m_ContextualTooltip;

	public GameObject m_EquipButtonParent;
	public GameObject m_SellButtonParent;
	public GameObject m_UpgradeButtonParent;
	public GameObject m_UnequipButtonParent;
	public GameObject m_UpgradeCostObject;
	public UIDesaturater m_SellButtonDesaturator;
	public UIDesaturater m_EquipButtonGreyscaler;
	public Button m_EquipButton;
	public Button m_UnequipButton;
	public Button m_SellButton;
	public Button m_UpgradeButton;
	/// <summary>
	/// Unity replaces this empty array with the serialized one on load.
	/// </summary>
	public Button[] m_HidePanelButtons = new Button[0];
	public Text m_SellPriceText;
	public Text m_UpgradeCostText;
	public Image m_UpgradeCoinImage;
	public Text m_UpgradeFullText;
	public GameObject m_FX_UpgradeButton;
	public GameObject m_CoinImage;
	public Text m_EquipCostText;
	public UIAnimationSequence m_PetUpgradeAnimationSequence;
}
