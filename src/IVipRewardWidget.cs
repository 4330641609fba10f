/// <summary>
/// A widget on the VIP tier bar that shows one reward: it can be marked collected, show the
/// reward's tooltip, and play its reward effect (returning how long that takes).
/// </summary>
public interface IVipRewardWidget
{
	GSVipReward RewardData { get; }
	void MarkRewardCollected();
	void ShowTooltip();
	float PlayRewardFX();
}
