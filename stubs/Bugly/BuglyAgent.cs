// Stand-in for the Bugly crash-reporting agent (BuglyAgent). Keeps the user id it is given; reports
// nothing.
public static class BuglyAgent
{
    public static string UserId { get; private set; }

    public static void SetUserId(string userId)
    {
        UserId = userId;
    }
}
