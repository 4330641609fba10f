namespace DB
{
    // The stamina table of the DB layer. In this version stamina is kept by StaminaManager from the
    // server's values and the game data's properties, so it caches nothing; StartSceneManager.RestartGame
    // resets it with the other DB tables.
    public static class StaminaDB
    {
        public static void Reset()
        {
        }
    }
}
