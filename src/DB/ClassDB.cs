namespace DB
{
    public class ClassDB
    {
    }
}
