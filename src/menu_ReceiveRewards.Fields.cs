using UnityEngine;

// The claim section with the item's picture, its zoop and its particle effect.
public partial class menu_ReceiveRewards
{
	public GameObject rewardClaimSection;
	public SpriteSwapper claimAvatar;
	public GameObject claimAvatarZoop;
	public ParticleSystem claimAnim;
}
