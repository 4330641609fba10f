namespace DB
{
    public class CraftingDB
    {
    }
}
