/// <summary>
/// Deals its amount as base damage only when the affected stat is hp.
/// </summary>
public class SnipeEffect : Effect
{
    protected override float baseDamage
    {
        get
        {
            return statAffected == StatType.hp ? amount : 0;
        }
    }
}
