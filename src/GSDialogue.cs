/*
 * Static battle dialogue lines and the filter that picks which lines a speaker may say. Each row
 * names a dialogue type, an optional speaker class and an optional target class; PostRuntimeFill
 * caches the id hash and the localized text once data is loaded. GetCharacterDialogueOptions scans
 * every row and keeps those whose type matches and whose class rules pass DialogueIsAvailable.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSDialogue : GSStaticData<GSDialogue>
{
	public enum DialogueType
	{
		None = 0,
		BattleCry,
		BattleCryComeback,
		ThankYou,
		YoureWelcome,
		Insult,
		JoinInsult,
		Comeback,
		Wounded,
		Idle,
		TransitionComment,
		TransitionResponse,
	}

	// The answers that speak against the one they answer.
	public static readonly DialogueType[] NEGATIVE_RESPONSES = { DialogueType.JoinInsult, DialogueType.Comeback };

	[JsonProperty("type")]
	public DialogueType m_Type;

	[JsonProperty("classID")]
	public int m_ClassID;

	// 0: the line may be said to anyone.
	[JsonProperty("targetClassID")]
	public int m_TargetClassID;

	[JsonProperty("text")]
	public string m_Text;

	[JsonProperty("weight")]
	public float m_Weight;

	[JsonIgnore]
	public int m_IDHash;

	[JsonIgnore]
	public string m_LocalizedText;

	public override void PostRuntimeFill()
	{
		m_IDHash = id != null ? id.GetHashCode() : 0;
		m_LocalizedText = LocUtil.Localize(m_Text);
	}

	public static bool DialogueIsAvailable(GSDialogue dialogue, BattleCharacter speakingCharacter, BattleCharacter associatedCharacter)
	{
		// A classID of 0 lets any speaker use the line; otherwise the speaker must exist and
		// match, so a line for class 12 fails for a class 7 speaker.
		if (dialogue.m_ClassID != 0 && (speakingCharacter == null || speakingCharacter.character.classID != dialogue.m_ClassID))
		{
			return false;
		}

		if (dialogue.m_TargetClassID != 0 && (associatedCharacter == null || associatedCharacter.character.classID != dialogue.m_TargetClassID))
		{
			return false;
		}

		return true;
	}

	public static List<GSDialogue> GetCharacterDialogueOptions(BattleCharacter speakingCharacter, BattleCharacter associatedCharacter, DialogueType dialogueType)
	{
		List<GSDialogue> options = new List<GSDialogue>();
		if (data == null)
		{
			// No data yields an empty list, never null.
			return options;
		}

		foreach (GSDialogue dialogue in data.Values)
		{
			if (dialogue.m_Type == dialogueType && DialogueIsAvailable(dialogue, speakingCharacter, associatedCharacter))
			{
				options.Add(dialogue);
			}
		}

		return options;
	}
}
