// The animator trigger an action fires on a target it lands on.
public enum getHitTriggerType
{
    getHit,
    getBuff
}
