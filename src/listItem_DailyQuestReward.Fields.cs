using UnityEngine;
using UnityEngine.UI;

// A goal reward's icon and count, the hero token look (image, mask and background), its tooltip,
// the reward shown, and the hero whose info opens on a tap.
public partial class listItem_DailyQuestReward
{
  public SpriteSwapper m_RewardIcon;
  public Text m_RewardCountText;
  public SpriteSwapper m_HeroTokenImage;
  public Mask m_HeroTokenMask;
  public Image m_HeroTokenBG;
  public TooltipButton m_Tooltip;

  private DB.CraftingDB.QuantityChanceItem m_FlattenedItem;
  private GSCharacter m_CachedCharacterReference;
  private bool m_OpenInfoMenu;
}
