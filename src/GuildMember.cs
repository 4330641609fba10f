public class GuildMember
{
}
