/*
 * Starts asynchronous bundle loads for each non-null hero, enemy and reinforcement in the battle
 * data, and stores the model handle and skill controller handles per unitID. Unload later releases
 * both sets and drops the entries, so Initialize or DownloadSingleCharacter must have run for that
 * unitID first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;

public class CharLoader
{
	/// <summary>
	/// Keyed by unitID; an entry here means that character's loads were started.
	/// </summary>
	private Dictionary<int, BundleAssetHandle<GameObject>> m_ModelHandles = new Dictionary<int, BundleAssetHandle<GameObject>>(20);
	private Dictionary<int, List<BundleAssetHandle<GameObject>>> m_SkillHandles = new Dictionary<int, List<BundleAssetHandle<GameObject>>>(20);


#region Public API

	public CharLoader()
	{
		// Nothing to do.
	}

	public void Initialize()
	{
		foreach(Character hero in BattleInitData.heroes)
		{
			if (hero != null)
			{
				DownloadSingleCharacter(hero);
			}
		}

		foreach(Character[] group in BattleInitData.enemies)
		{
			foreach(Character enemy in group)
			{
				if (enemy != null)
				{
					DownloadSingleCharacter(enemy);
				}
			}
		}

		foreach(Character[] group in BattleInitData.enemyReinforcements)
		{
			foreach(Character enemy in group)
			{
				if (enemy != null)
				{
					DownloadSingleCharacter(enemy);
				}
			}
		}
	}

	/// <summary>
	/// A unitID with no handles throws KeyNotFoundException at the first lookup, before anything is
	/// released.
	/// </summary>
	public void Unload(BattleCharacter deadCharacter)
	{
		// First unload the model asset.
		m_ModelHandles[deadCharacter.character.unitID].Unload();
		m_ModelHandles.Remove(deadCharacter.character.unitID);

		// Then unload the skill controller assets.
		foreach(BundleAssetHandle<GameObject> skill in m_SkillHandles[deadCharacter.character.unitID])
		{
			skill.Unload();
		}
		m_SkillHandles.Remove(deadCharacter.character.unitID);
	}

	public void DownloadSingleCharacter(Character c)
	{
		// A second character with the same unitID is logged and skipped, so the first character's
		// handles stay in place.
		if (m_ModelHandles.ContainsKey(c.unitID))
		{
			Debug.LogError(Str.Build("CharLoader.DownloadSingleCharacter: Cannot download character with id \"", c.id,
									 "\", a handle already exists with the same unitID ", c.unitID.ToString(), "."));
			return;
		}

		BundleAssetHandle<GameObject> h = DMBundleUtil.LoadAssetAsync<GameObject>(c.resourceName);
		m_ModelHandles.Add(c.unitID, h);

		List<BundleAssetHandle<GameObject>> skillHandles = new List<BundleAssetHandle<GameObject>>(c.skills.Count);
		foreach(Skill s in c.skills)
		{
			// Skills without a controller get no handle, so this list can be shorter than
			// c.skills, or empty.
			if(s.controller != null)
			{
				skillHandles.Add(DMBundleUtil.LoadAssetAsync<GameObject>(s.controller));
			}
		}
		m_SkillHandles.Add(c.unitID, skillHandles);
	}

#endregion // Public API

}
