namespace DB
{
    public class QuestDB
    {
    }
}
