namespace DB
{
    public class BattleDB
    {
    }
}
