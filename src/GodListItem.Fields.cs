using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

// A guild god's row: the titan it offers (set in the scene), its affinity, level and bonus texts,
// the choose, switch, select and unlock buttons with the unlock cost and animation, and which titan
// the guild has now.
public partial class GodListItem
{
    public int titanId;
    public SpriteSwapper titanProperty;
    public Text bonusTitanText;
    public Text levelText;
    public Text costText;
    public GameObject chooseButton;
    public GameObject switchButton;
    public GameObject selectedButton;
    public GameObject unlockButton;
    public GameObject lockImage;
    public SkeletonGraphic unlockAnimation;

    private int currentSelected;
    private GSGuildTitan titanCost;
    private bool titanLocked;
    private int currentCost;
}
