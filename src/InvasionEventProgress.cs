using System.Collections.Generic;

// The player's progress in an invasion event's current phase, as the server sends it after a
// battle: the campaign notes he found and what the battle changed.
public class InvasionEventProgress
{
	public string event_id;
	public string phase_id;
	public int difficulty;
	public bool phase_complete;
	public bool same_battle;
	public bool same_zone;
	public bool to_easy;
	public bool to_hard;
	public string[] notes;
	public List<string> searched_battles = new List<string>();

	public bool IsPhaseComplete()
	{
		return phase_complete;
	}
}
