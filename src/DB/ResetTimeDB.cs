namespace DB
{
    // The reset times' table of the DB layer. In this version the resets are worked out by
    // ResetTimerManager and DBTimeHelper, so it caches nothing; StartSceneManager.RestartGame resets
    // it with the other DB tables.
    public static class ResetTimeDB
    {
        public static void Reset()
        {
        }
    }
}
