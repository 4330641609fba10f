/*
 * Runs a skill from cooldown bookkeeping through its animation to applying effects and reporting
 * the outcome to dialogue. startSkill is a coroutine that loads the skill's action controller
 * prefab by name and instantiates it. It then prepares the copy with
 * AssertValidActionControllerSettings and SetupActionController and may attach a special override
 * controller. It waits for the controller to finish before running each target's EffectProcessor.
 * GetSkillHitTargets decides who is hit: numTargets 1 means only the primary target, 0 means every
 * possible target with the primary first, and larger values add random picks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// this is the master class in charge of procesing the various effects of a skill;
/// </summary>
public partial class SkillManager : MonoBehaviour
{
    /// <summary>
    /// this function starts the process for each effect of a skill;
    /// </summary>
    /// <returns>The skill.</returns>
    /// <param name="battleCharacter">Battle character.</param>
    /// <param name="target">Target.</param>
    /// <param name="skill">Skill.</param>
    public IEnumerator startSkill(BattleCharacter battleCharacter, BattleCharacter target, Skill skill, BattleManager bm, bool overrideNullController = false)
    {
        // Called before any early exit, so dialogue is told an action started even when the skill
        // then fails to play.
        DialogueManager.Get().ActionStarting();

        // Only skills with skillIndex above 0 and a positive cooldown get the sanity check and a
        // new cooldown.
        if (skill.skillIndex > 0 && skill.cooldown > 0)
        {
            // Runs before currentCooldown is set, because it inspects and then resets the turn
            // counter left from the previous cast.
            SanityCheckSkill(skill);
            skill.currentCooldown = skill.cooldown + 1;
        }

        // The returned effects are not kept here; SetupActionController spawns effects again for
        // each hit target.
        skill.SpawnEffects(battleCharacter, target);

        // With no controller and the override set, effects are applied at once with no animation,
        // wounded or finished dialogue, and no clearing of m_TargetedCharacter.
        if (skill.controller == null && overrideNullController)
        {
            List<BattleCharacter> targets = GetSkillHitTargets(skill, battleCharacter, target);
            List<EffectProcessor> eps = EffectProcessor.UseSkillOnAllTargets(skill, battleCharacter, targets);
            for (int i = 0; i < targets.Count; ++i)
            {
                // eps is indexed in step with targets. Targets are not deduplicated on this path,
                // so a repeated random pick is processed once per occurrence.
                eps[i].processEverything(battleCharacter, targets[i], true);
            }
            yield break;
        }

        if (skill.controller == null)
        {
            Debug.LogError("SkillManager.startSkill: Skill " + skill.id + " is trying to play, but its controller is null.");
            yield break;
        }

        // skill.controller is used as the asset name in the bundles; a missing asset, component or
        // controller name logs an error and ends the coroutine.
        GameObject actionControllerPrefabRef = DMBundleUtil.LoadAsset<GameObject>(skill.controller);
        if (actionControllerPrefabRef == null)
        {
            Debug.LogError("SkillManager.startSkill: Skill controller prefab " + skill.controller + " does not exist in assetbundles.");
            yield break;
        }

        ActionController actionControllerPrefab = actionControllerPrefabRef.GetComponent<ActionController>();

        if (actionControllerPrefab == null)
        {
            Debug.LogError("SkillManager.startSkill: Skill controller prefab " + skill.controller + " does not have an action controller component.");
            yield break;
        }

        // Working on an instance means the settings changed below alter only this copy, not the
        // loaded prefab.
        ActionController actionController = Instantiate(actionControllerPrefab);

        AssertValidActionControllerSettings(skill, battleCharacter, target, actionController);

        // The returned list is deduplicated and has the same order as actionController.processors
        // and targetChars, which the loops below rely on.
        List<BattleCharacter> targetBattleCharacters = SetupActionController(skill, battleCharacter, target, actionController);
        // Health before the action is recorded per target so that only a drop across the wounded
        // threshold during this action triggers dialogue.
        List<float> preActionHealthAmounts = new List<float>(targetBattleCharacters.Count);
        for (int i = 0; i < targetBattleCharacters.Count; ++i)
        {
            preActionHealthAmounts.Add(targetBattleCharacters[i].character.hp);
        }

        // Any override controller is attached before the action starts, since startAction runs
        // right after.
        TrySetupSpecialAction(battleCharacter, target, actionController, skill, bm);
        // autoStart was turned off earlier, so the action begins only here, driven by this
        // manager.
        StartCoroutine(actionController.startAction());
        // The loop ends once the controller compares equal to null, which for a Unity object also
        // happens after it is destroyed.
        while (actionController != null)
        {
            yield return null;
        }

        if (actionController.casterProcessor != null)
        {
            actionController.casterProcessor.processEverything(battleCharacter, target, true);
        }

        // Evaded targets get no effects. The hit flag is true only when the controller's
        // getHitTrigger is getHit.
        for (int i = 0; i < actionController.targetChars.Count; ++i)
        {
            if (!actionController.processors[i].WasEvaded())
            {
                //true means this is when a character gets hit. Some spawn variants may want to occur on impact.
                actionController.processors[i].processEverything(battleCharacter, targetBattleCharacters[i], actionController.actionSetup.getHitTrigger == getHitTriggerType.getHit);
            }
        }

        // Only targets on the other team from the caster are reported as attacked, one after
        // another, each awaited before the next.
        for (int i = 0; i < targetBattleCharacters.Count; ++i)
        {
            if (targetBattleCharacters[i].isHeroTeam == battleCharacter.isHeroTeam)
            {
                continue;
            }
            yield return targetBattleCharacters[i].Attacked(battleCharacter, skill);
        }

        // The primary target's team decides whether the action counts as offensive or defensive,
        // even if other hit targets are on a different team.
        if (battleCharacter.isHeroTeam != target.isHeroTeam)
        {
            for (int i = 0; i < targetBattleCharacters.Count; ++i)
            {
                // Fires only on a crossing: a living target whose hp ratio was above
                // WOUNDED_AMOUNT before and is at or below it now. A target already at or below
                // the threshold before the action is not reported again.
                if (!targetBattleCharacters[i].character.isDead &&
                    preActionHealthAmounts[i] / targetBattleCharacters[i].character.maxHP > BattleCharacter.WOUNDED_AMOUNT &&
                    targetBattleCharacters[i].character.hp / targetBattleCharacters[i].character.maxHP <= BattleCharacter.WOUNDED_AMOUNT)
                {
                    DialogueManager.Get().CharacterWounded(targetBattleCharacters[i]);
                }
            }
            DialogueManager.Get().OffensiveActionFinished(battleCharacter, target);
        }
        else
        {
            DialogueManager.Get().DefensiveActionFinished(battleCharacter, target);
        }

        // clear target. kind of a gross way to do this but none of the skill mechanics really allow a clean way to clear the target from the manager script :\
        m_TargetedCharacter = null;
    }

    /// <summary>
    /// Forces getHit as the trigger when a direct-damage skill hits the other team, and warns when
    /// a multi-target skill's projectile count differs from numTargets. It then activates the copy
    /// and disables autoStart so startSkill controls when it runs.
    /// </summary>
    public static void AssertValidActionControllerSettings(Skill skill, BattleCharacter battleCharacter, BattleCharacter target, ActionController actionController)
    {
        if (actionController.actionSetup.getHitTrigger != getHitTriggerType.getHit &&
            battleCharacter.isHeroTeam != target.isHeroTeam &&
            skill.doesDirectDamage)
        {
            Debug.LogWarning(string.Format(
                "SkillManager.startSkill: Skill with ID \"{0}\" deals damage but the action controller {1} getHitTrigger is {2}. Setting the getHitTrigger to getHit.",
                skill.id, actionController.gameObject.name, actionController.actionSetup.getHitTrigger));
            actionController.actionSetup.getHitTrigger = getHitTriggerType.getHit;
        }

        // A mismatch only warns; SetupActionController skips projectile slots beyond the array
        // length.
        if (skill.numTargets > 1 && actionController.projectileSettings.Length != skill.numTargets)
        {
            Debug.LogWarning(string.Format("SkillManager.startSkill: Multi-Target skill with ID \"{0}\" has {1} targets and {2} projectiles.",
                skill.id, skill.numTargets, actionController.projectileSettings.Length));
        }

        actionController.gameObject.SetActive(true);
        actionController.autoStart = false;
        // Must be set before SetupActionController reads it; numTargets 0 (target all) gives
        // false, so targets do not get individual projectile settings assigned.
        actionController.actionSetup.individualTargetActions = skill.numTargets > 0;
    }

    /// <summary>
    /// Merges repeated hit targets by gameObject. For hits [A, B, A], uniqueTargets is [A, B].
    /// processors[0] receives A's effects twice, from j = 0 and j = 2, and processors[1] receives
    /// B's effects once. With individual actions, projectileSettings[0] and [2] get targetIndex 0
    /// and projectileSettings[1] gets targetIndex 1.
    /// </summary>
    public static List<BattleCharacter> SetupActionController(Skill skill, BattleCharacter battleCharacter, BattleCharacter primaryTarget, ActionController actionController)
    {
        List<BattleCharacter> allSkillHitTargets = SkillManager.GetSkillHitTargets(skill, battleCharacter, primaryTarget);

        // spawn any caster side effects and create the caster processor for them
        if (skill.SpawnCasterEffects(battleCharacter, primaryTarget) != null)
        {
            // The caster processor is created only when SpawnCasterEffects returns non-null, so
            // startSkill checks it for null.
            actionController.casterProcessor = new EffectProcessor(new List<Effect>(skill.spawnedCasterEffects), skill.isPassive);
        }

        actionController.processors = new List<EffectProcessor>(allSkillHitTargets.Count);
        List<BattleCharacter> uniqueTargets = new List<BattleCharacter>();

        // for each target, process this skill if that target is not already one of the targets for this skill
        List<GameObject> uniqueTargetGameObjs = new List<GameObject>(allSkillHitTargets.Count);
        for (int i = 0; i < allSkillHitTargets.Count; ++i)
        {
            if (uniqueTargetGameObjs.Contains(allSkillHitTargets[i].gameObject))
            {
                continue;
            }

            int uniqueTargetIndex = uniqueTargetGameObjs.Count;
            uniqueTargetGameObjs.Add(allSkillHitTargets[i].gameObject);

            uniqueTargets.Add(allSkillHitTargets[i]);
            actionController.processors.Add(new EffectProcessor(new List<Effect>(), skill.isPassive));
            // Starting at i finds every later duplicate of this target; earlier duplicates were
            // already skipped by the Contains check above.
            for (int j = i; j < allSkillHitTargets.Count; ++j)
            {
                if (allSkillHitTargets[i] == allSkillHitTargets[j])
                {
                    if (actionController.actionSetup.individualTargetActions && j < actionController.projectileSettings.Length)
                    {
                        actionController.projectileSettings[j].targetIndex = uniqueTargetIndex;
                    }
                    actionController.processors[uniqueTargetIndex].AddEffects(skill.SpawnEffects(battleCharacter, allSkillHitTargets[i]));
                }
            }
        }

        // targetChars, processors and the returned list all share one order and length.
        actionController.targetChars = uniqueTargetGameObjs;

        actionController.character = battleCharacter.gameObject;

        return uniqueTargets;
    }

    public static List<BattleCharacter> GetSkillHitTargets(Skill skill, BattleCharacter source, BattleCharacter target)
    {
        // target single - numTargets 1
        if (skill.numTargets == 1)
        {
            List<BattleCharacter> chars = new List<BattleCharacter>();
            chars.Add(target);
            return chars;
        }

        List<BattleCharacter> possibleTargets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(source, skill));

        // target all - numTargets 0
        if (skill.numTargets == 0)
        {
            // The primary target is moved or inserted to the front, so it appears exactly once and
            // first even when it was not among the possible targets.
            if (possibleTargets.Contains(target))
            {
                possibleTargets.Remove(target);
            }
            possibleTargets.Insert(0, target);
            return possibleTargets;
        }

        // target random  - numTargets 2
        List<BattleCharacter> randomTargets = new List<BattleCharacter>();
        // The primary always fills the first slot. For numTargets 3 the list is the primary plus
        // two picks drawn with replacement, which may repeat or include the primary again.
        int numRandomTargets = skill.numTargets;
        randomTargets.Add(target);
        --numRandomTargets;

        for (int i = 0; i < numRandomTargets; ++i)
        {
            randomTargets.Add(possibleTargets[Random.Range(0, possibleTargets.Count)]);
        }

        return randomTargets;
    }

    /// <summary>
    /// a function that is called at boot to create the top level skill manager
    /// </summary>
    /// <returns>The skill manager.</returns>
    public static SkillManager createSkillManager()
    {
        GameObject sm = new GameObject("Skill Manager");
        return sm.AddComponent<SkillManager>();
    }

    // Special Effects
    // ------------------------------------------
    void TrySetupSpecialAction(BattleCharacter battleCharacter, BattleCharacter target, ActionController actionController, Skill skill, BattleManager battleManager)
    {
        // Effects are scanned in order. The first ReuseLastSkill, or CommandAttack whose
        // requirements hold, sets the override and returns, so FullTeamCombo effects collected so
        // far are ignored. A failing CommandAttack is marked failed and scanning continues.
        List<Effect> fullTeamComboEffects = new List<Effect>(skill.spawnedEffects.Count);

        for (int i = 0; i < skill.spawnedEffects.Count; ++i)
        {
            if (skill.spawnedEffects[i].type == EffectType.FullTeamCombo)
            {
                fullTeamComboEffects.Add(skill.spawnedEffects[i]);
            }

            if (skill.spawnedEffects[i].type == EffectType.ReuseLastSkill)
            {
                SetupReuseLastSkill(target, actionController);
                return;
            }
            else if (skill.spawnedEffects[i].type == EffectType.CommandAttack)
            {
                if (CommandAttackEffect.MeetsRequirements(skill.spawnedEffects[i], target))
                {
                    SetupCommandAttack(target, actionController);
                    return;
                }
                else
                {
                    skill.spawnedEffects[i].EffectFailed();
                }
            }
        }

        if (fullTeamComboEffects.Count > 0)
        {
            SetupFullTeamCombo(fullTeamComboEffects, target, actionController);
        }
        else if (skill.doesDirectDamage)
        {
            // The friendship-combo lookup applies only when no full-team combo effect was found
            // and the skill deals direct damage.
            actionController.acOverride = SpecialMoveStarter.TryFindFriendshipCombo(battleCharacter, target, actionController);
        }
    }

    /// <summary>
    /// Builds a chain of combo controllers: each qualifying character's controller becomes the
    /// acOverride of the current tail. The tail then advances to that override's
    /// overrideActionController. A character matching no effect, or whose controller cannot be
    /// created, is skipped, and the chain continues from the same tail.
    /// </summary>
    void SetupFullTeamCombo(List<Effect> fullTeamComboEffects, BattleCharacter target, ActionController actionController)
    {
        ActionController prevActionController = actionController;
        List<BattleCharacter> comboCharacters = BattleManager.GetAllCurrentCharacters();
        for (int i = 0; i < comboCharacters.Count; ++i)
        {
            bool meetsRequirements = false;
            for (int j = 0; j < fullTeamComboEffects.Count; ++j)
            {
                if (FullTeamComboEffect.MeetsRequirements(fullTeamComboEffects[j], comboCharacters[i]))
                {
                    meetsRequirements = true;
                    break;
                }
            }

            if (!meetsRequirements)
            {
                continue;
            }

            prevActionController.acOverride = SpecialMoveStarter.CreateFriendshipComboController(comboCharacters[i], target, prevActionController);

            if (prevActionController.acOverride == null)
            {
                continue;
            }

            // Combo text is turned off for every link in the chain.
            prevActionController.acOverride.playComboText = false;
            prevActionController = prevActionController.acOverride.overrideActionController;
        }
    }

    void SetupReuseLastSkill(BattleCharacter target, ActionController actionController)
    {
        actionController.acOverride = SpecialMoveStarter.CreateReuseLastSkillController(target, actionController);
        actionController.acOverride.playComboText = false;
    }

    void SetupCommandAttack(BattleCharacter target, ActionController actionController)
    {
        actionController.acOverride = SpecialMoveStarter.CreateCommandAttackController(target, actionController);
        actionController.acOverride.playComboText = false;
    }

    /// <summary>
    /// Called when a cooldown skill is cast. A turn counter already at 0 or above at that point
    /// triggers check F. The counter is then reset and incremented to start counting the new
    /// cooldown. Finally the skill's cooldown is compared with the static data for its id.
    /// </summary>
    void SanityCheckSkill(Skill skill)
    {
        // solve for a F sanity check
        if (skill.GetTurnCounter() >= 0)
        {   // while this skill was on cooldown something triggered it to reduce it's cooldown, bad
            SanityChecks.SanityCheckF();
        }

        skill.ResetTurnCounter();
        skill.IncrementTurnCounter();

        // sanity check for solving for C
        GSSkill baseSkill = GSStaticData<GSSkill>.ByID(skill.id);
        // Without a static entry the cooldown comparison, check C, is skipped; the turn counter
        // has already been reset by then.
        if (baseSkill == null)
        {   // could not find the char's skill in static skills, something went something wrong with the save data
            return;
        }

        if (skill.cooldown != baseSkill.cooldown)
        {   // character has a skill that does not match what it should be on the server
            SanityChecks.SanityCheckC();
        }
    }
}
