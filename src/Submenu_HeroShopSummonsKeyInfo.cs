/// <summary>
/// The potential summons of a hero shop key, on the feature shop purchase confirmation.
/// </summary>
public class Submenu_HeroShopSummonsKeyInfo : submenu_ShopPotentialSummons
{
}
