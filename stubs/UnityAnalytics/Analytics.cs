// Stand-in for the Unity Analytics service (UnityEngine.Analytics). The code names the namespace only
// (menu_AccountName.cs, menu_EventArenaChallenge.cs); nothing in it is called.
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
    }
}
