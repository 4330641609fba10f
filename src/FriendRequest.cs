using Newtonsoft.Json;

public class FriendRequest
{
	[JsonProperty("friend")]
	private Friend m_Friend;

	[JsonIgnore]
	public Friend Friend
	{
		get { return m_Friend; }
	}
}
