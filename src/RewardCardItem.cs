using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward card of the reward sequence: the item or hero picture, its glow, quantity text,
/// card animation and particles.
/// </summary>
public class RewardCardItem : MonoBehaviour
{
	public SpriteSwapper currentItem;
	public SpriteSwapper HeroImage;
	public SpriteSwapper rarityImage;
	public GameObject HeroGO;
	public Image glowImage;
	public Color cardGlowColor = Color.white;
	public Text zoopText;
	public Text bonusText;
	public Animator anim;
	public GameObject particles;
	public bool showParticles;
	public Canvas canvasGlow;
	public Canvas canvasUI;
}
