// Stand-in for the Adjust attribution SDK (com.adjust.sdk). The code names the namespace only
// (StartSceneManager.cs); nothing in it is called.
namespace com.adjust.sdk
{
    public static class Adjust
    {
    }
}
