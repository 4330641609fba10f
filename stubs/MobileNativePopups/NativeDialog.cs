// Stand-in for the Mobile Native Popups plugin (MobileNativePopups). The code names the namespace only
// (IntroTutorialManager.3.cs); nothing in it is called.
namespace MobileNativePopups
{
    public static class NativeDialog
    {
    }
}
