// Stand-in for the Chartboost ad SDK (ChartboostSdk). The code names the namespace only
// (Shop_HeroDealItem.2.cs); nothing in it is called.
namespace ChartboostSdk
{
    public static class Chartboost
    {
    }
}
