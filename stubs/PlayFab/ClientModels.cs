// Stand-in for the PlayFab backend SDK's client models (PlayFab.ClientModels). The code names the
// namespace only (DraftDungeonManager.cs); nothing in it is called.
namespace PlayFab.ClientModels
{
    public class LoginResult
    {
    }
}
