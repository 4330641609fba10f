// Stand-in for Firebase Cloud Messaging (Firebase.Messaging). The code names the namespace only
// (subMenu_TournamentEnd.cs); nothing in it is called.
namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
    }
}
