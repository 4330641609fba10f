namespace DB
{
    // The pets' table of the DB layer. In this version the pets are read from the game data (GSPet),
    // so it caches nothing; StartSceneManager.RestartGame resets it with the other DB tables.
    public static class PetDB
    {
        public static void Reset()
        {
        }
    }
}
