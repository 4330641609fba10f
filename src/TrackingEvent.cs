using System.Collections.Generic;

/// <summary>
/// An analytics event: its name and the values sent with it.
/// </summary>
public class TrackingEvent
{
	public TrackingEvent(string name)
	{
		Name = name;
		Payload = new Dictionary<string, object>();
	}

	public string Name { get; private set; }
	public Dictionary<string, object> Payload { get; private set; }
}
