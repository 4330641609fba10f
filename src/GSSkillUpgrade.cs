/*
 * Finds the skill upgrade a character needs for its next awakening level, using a lazily built
 * index from signature (override character, affinity, rarity, awake level) to upgrade ID. A row
 * for that specific character is preferred over a generic row with no override character.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GSSkillUpgrade : GSStaticData<GSSkillUpgrade>
{
	public int rarity;
	public int awakeLvl;
	public int gemItemID;
	public int quantity;
	public int coins;
	public int addKeyID;
	public string overrideCharacterID = Core.Str.EMPTY;
	public string affinity = Core.Str.EMPTY;

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		// Emptying the index makes the next GetNextSkillUpgrade call rebuild it from current data.
		s_IdsBySignature.Clear();
	}

	public static GSSkillUpgrade GetNextSkillUpgrade(Character character)
	{
		if(s_IdsBySignature.Count <= 0)
		{
			Init();
		}

		// Targets the following level: a character at awakenedLevel 2 matches rows with awakeLvl
		// 3.
		var signature = new Signature(character.id, character.affinity, character.rarity, character.awakenedLevel+1);
		if(s_IdsBySignature.ContainsKey(signature))
		{
			return ByID(s_IdsBySignature[signature]);
		}

		signature = new Signature(null, character.affinity, character.rarity, character.awakenedLevel+1);
		if(s_IdsBySignature.ContainsKey(signature))
		{
			return ByID(s_IdsBySignature[signature]);
		}

		return null;
	}

	private static void Init()
	{
		s_IdsBySignature = new Dictionary<Signature, string>();
		foreach(var skillUpgrade in data.Values)
		{
			// A later row with the same signature overwrites an earlier one.
			s_IdsBySignature[new Signature(skillUpgrade.overrideCharacterID, skillUpgrade.affinity, skillUpgrade.rarity, skillUpgrade.awakeLvl)] = skillUpgrade.id;
		}
	}

	static Dictionary<Signature, string> s_IdsBySignature = new Dictionary<Signature, string>();
	struct Signature
	{
		private string overrideCharacterID;
		private string affinity;
		private int rarity;
		private int awakeLvl;
		public Signature(string overrideCharacterID, string affinity, int rarity, int awakeLvl)
		{
			// Empty override IDs become null so generic rows match the fallback key built with
			// null.
			this.overrideCharacterID = Core.Str.IsEmpty(overrideCharacterID) ? null : overrideCharacterID;
			this.affinity = affinity;
			this.rarity = rarity;
			this.awakeLvl = awakeLvl;
		}
	}
}
