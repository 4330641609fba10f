// Stand-in for Facebook.MiniJSON of the Facebook SDK for Unity. The code names the namespace only
// (menu_HeroSummoner.cs, submenu_PetInfo.cs); nothing in it is called.
namespace Facebook.MiniJSON
{
    public static class Json
    {
    }
}
