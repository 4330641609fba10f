using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

// A guild gift row's scene references and state: the gift, its static data, how many such gifts the
// row stands for, and the collect effects.
public partial class listItem_GuildGifts
{
	public SpriteSwapper m_GiftImage;
	public Text m_GiftTitle;
	public Text m_GiftGiver;
	public GameObject m_CountContainer;
	public Text m_Count;
	public Transform m_ItemObject;
	public GameObject m_CollectButtonFX;
	public SkeletonGraphic m_CollectOutroFX;

	private menu_GuildGifts m_ParentMenu;
	private ServerObjects.GuildGift m_Gift;
	private GSGuildGifts m_GsGift;
	private int count;
}
