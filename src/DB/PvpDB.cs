namespace DB
{
    public class PvpDB
    {
    }
}
