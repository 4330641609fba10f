public class BrawlUser
{
}
