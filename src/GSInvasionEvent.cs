/// <summary>
/// Invasion event data on top of the shared event texts. It holds localization terms and images for
/// phases, mission states, notes and wave starts, plus a story ID and the note IDs the event shows.
/// </summary>
[System.Serializable]
public class GSInvasionEvent : GSEvent<GSInvasionEvent>
{
	public string invasionTargetLoc;
	public string phaseTimerLoc;
	public string phaseCompleteTimerLoc;
	public string phaseActionButtonLoc;
	public string zoneMarkerImage;
	public string missionNotBeatenImage;
	public string missionNotFoundImage;
	public string missionSearchImage;
	public string noteBackground;
	public string noteIcon;
	public string waveStartTitle;
	public string waveStartImage;
	public int storyId;
	public string firstBattleNoteID;
	public string closeNoteID;
	public string toEasyNoteID;
	public string toHardNoteID;
	public string splitDifficultyNoteID;
}
