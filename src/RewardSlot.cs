public class RewardSlot
{
}
