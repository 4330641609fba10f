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

	// Takes the requesting player's data from the server's copy of the same request.
	public void UpdateFromServer(FriendRequest fromServer)
	{
		if (fromServer == null || fromServer.m_Friend == null)
		{
			return;
		}

		if (m_Friend == null)
		{
			m_Friend = fromServer.m_Friend;
		}
		else
		{
			m_Friend.UpdateFromServer(fromServer.m_Friend);
		}
	}
}
