public class GuildChatMessage
{
}
