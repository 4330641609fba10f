public class DailyShopHero
{
}
