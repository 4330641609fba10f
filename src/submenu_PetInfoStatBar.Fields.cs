using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

// One stat bar of the pet info panel: the pet and last amount shown, the icon and text, the bar and
// its fill, the flashes played when the stat rises, and the stat's tooltip.
public partial class submenu_PetInfoStatBar
{
	private Pet pet;
	private float lastAmount;

	public SpriteSwapper icon;
	public Text text;
	public RectTransform bar;
	public RectTransform fill;
	public SkeletonGraphic flashLeft;
	public SkeletonGraphic flashMid;
	public SkeletonGraphic flashRight;
	public TooltipButton tooltipButton;
}
