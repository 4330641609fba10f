namespace DB
{
    public class SideQuestDB
    {
    }
}
