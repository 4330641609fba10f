using Newtonsoft.Json;
using System;

[Serializable]
public class GSArenaChallengeEvent : GSEvent<GSArenaChallengeEvent>
{
	/// <summary> The max tickets </summary>
	public int kill_max;
	/// <summary> The event item (for accessing the store on this event) </summary>
	public int event_item;
	/// <summary> The max tick time in seconds </summary>
	public string max_tt;
}
