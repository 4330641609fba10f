using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the second action that joins an action already set up: a friend's combo (a hero whose
/// friendship with the attacker lets it strike with its friendship skill), an ally ordered to
/// attack, or an ally made to use its last skill again. The joining action is an
/// AdditionalAttackOverride wrapping an action controller of its own, aimed and loaded with its
/// effects like any skill's.
/// </summary>
public static class SpecialMoveStarter
{
	// Set by the tutorial to force the chance of a friend's combo (0 to 1); below zero it is not
	// forced.
	public static float tutorialFriendComboForceVal = -1f;

	/// <summary>
	/// Among the attacker's living hero allies with a friendship skill and a friendship with the
	/// attacker, the closest friend may join, on a roll of the combo chance.
	/// </summary>
	public static AdditionalAttackOverride TryFindFriendshipCombo(BattleCharacter attacker, BattleCharacter target, ActionController actionController)
	{
		if (attacker == null || !attacker.isHeroTeam || BlitzHelper.currentUser == null)
		{
			return null;
		}

		BattleCharacter bestFriend = null;
		int bestLevel = 0;
		foreach (BattleCharacter ally in attacker.GetAllies() ?? new List<BattleCharacter>())
		{
			if (ally == attacker || !CanJoin(ally) || ally.character.friendshipSkill == null)
			{
				continue;
			}
			int level = BlitzHelper.currentUser.GetFriendshipLevel(attacker.character.classID, ally.character.classID);
			if (level > bestLevel)
			{
				bestLevel = level;
				bestFriend = ally;
			}
		}

		if (bestFriend == null || Random.value >= GetComboChance(bestLevel))
		{
			return null;
		}
		return CreateFriendshipComboController(bestFriend, target, actionController);
	}

	public static AdditionalAttackOverride CreateFriendshipComboController(BattleCharacter comboCharacter, BattleCharacter target, ActionController actionController)
	{
		if (!CanJoin(comboCharacter))
		{
			return null;
		}
		Skill skill = comboCharacter.character.friendshipSkill ?? comboCharacter.character.attackSkill;
		return CreateOverride(comboCharacter, skill, ChooseTarget(comboCharacter, skill, target), actionController);
	}

	// The ally the skill was aimed at uses its last skill again, on the same target if it still can.
	public static AdditionalAttackOverride CreateReuseLastSkillController(BattleCharacter target, ActionController actionController)
	{
		if (target == null || target.lastUsedSkill == null)
		{
			return null;
		}
		Skill skill = target.lastUsedSkill.skill;
		return CreateOverride(target, skill, ChooseTarget(target, skill, target.lastUsedSkill.primaryTarget), actionController);
	}

	// The ally the skill was aimed at attacks at once with its basic attack.
	public static AdditionalAttackOverride CreateCommandAttackController(BattleCharacter target, ActionController actionController)
	{
		if (target == null)
		{
			return null;
		}
		Skill skill = target.character.attackSkill;
		BattleCharacter primaryTarget = actionController != null && actionController.targetChars.Count > 0 ? actionController.targetChars[0].GetComponent<BattleCharacter>() : null;
		return CreateOverride(target, skill, ChooseTarget(target, skill, primaryTarget), actionController);
	}

	// The forced tutorial chance; the friendship level data of this version carries no combo chance
	// of its own, so without the tutorial's value no friend joins.
	private static float GetComboChance(int friendshipLevel)
	{
		return tutorialFriendComboForceVal >= 0f ? tutorialFriendComboForceVal : 0f;
	}

	private static bool CanJoin(BattleCharacter character)
	{
		return character != null && character.character != null && !character.character.isDead
			&& !character.character.IsRenderedInactive() && !character.character.HasEffect(EffectType.ChargeUp);
	}

	// The wanted target if the skill can reach it, otherwise any target it can reach.
	private static BattleCharacter ChooseTarget(BattleCharacter caster, Skill skill, BattleCharacter wanted)
	{
		if (caster == null || skill == null)
		{
			return null;
		}
		List<BattleCharacter> possibleTargets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(caster, skill));
		if (possibleTargets.Count == 0)
		{
			return null;
		}
		return possibleTargets.Contains(wanted) ? wanted : possibleTargets[Random.Range(0, possibleTargets.Count)];
	}

	private static AdditionalAttackOverride CreateOverride(BattleCharacter caster, Skill skill, BattleCharacter target, ActionController actionController)
	{
		if (caster == null || skill == null || target == null || Core.Str.IsEmpty(skill.controller))
		{
			return null;
		}

		GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(skill.controller);
		ActionController actionPrefab = prefab != null ? prefab.GetComponent<ActionController>() : null;
		if (actionPrefab == null)
		{
			Debug.LogError("SpecialMoveStarter.CreateOverride: Skill controller prefab " + skill.controller + " has no action controller.");
			return null;
		}

		AdditionalAttackOverride attackOverride = new GameObject("AdditionalAttackOverride_" + skill.id).AddComponent<AdditionalAttackOverride>();
		attackOverride.actionPrefab = actionPrefab;
		attackOverride.Initialize();
		attackOverride.setAC(actionController);
		SkillManager.SetupActionController(skill, caster, target, attackOverride.overrideActionController);
		return attackOverride;
	}
}
