/*
 * One brawl period as served, with its tier, time window, ranked users and season. UserByID
 * returns null when users is null or no user matches the id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class Brawl
{
	public int tier;
	public int week;
	public long start;
	public long end;
	public long secondsUntilEnd;
	public List<BrawlUser> users;
	public BrawlSeason season;

	[JsonIgnore]
	public ServerObjects.ServerObj_Response parentResponse;

	public BrawlUser UserByID(int userID)
	{
		return users == null ? null : users.Find(user => user.userID == userID);
	}
}
