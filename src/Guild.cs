public class Guild
{
}
