public class Brawl
{
}
