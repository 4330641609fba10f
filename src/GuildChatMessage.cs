/// <summary>
/// One guild chat message: its number, sender, text and timestamp.
/// </summary>
public class GuildChatMessage
{
	public long msgNum;
	public int userID;
	public string username;
	public string msg;
	public long ts;
}
