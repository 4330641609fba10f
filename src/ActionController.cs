/*
 * Runs one battle action as a Unity component: it moves the acting character toward its targets,
 * plays its animation and addon effects, fires projectiles, delivers hits through effect
 * processors, then brings the character back and destroys itself. Start, or an outside caller,
 * runs startAction. startAction initializes once, picks one of three hit paths (individual
 * targets, group projectiles or a plain group action), then waits for the return movement, the
 * rotation back, any override controller and any delayed hits. Shared fields pass state between
 * the coroutines: waitForActionIn, waitingForHits and the finished flags. Update polls
 * actionFinished, the cutscene and the override, and tears the action down only when all three are
 * done. Movement uses DOTween tweens, and a CurvedRotationAnimation that Update steps each frame.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

/*
 * ActionController
 * Will control an actions movement, animations, particle effect and damage to the opponent
 */

public partial class ActionController: MonoBehaviour
{    
    [System.Serializable]
    public partial class ActionDelays
    {
        public ActionDelays()
        {
        }
    }

    [System.Serializable]
    public partial class ActionProjectileData
    {
        public ActionProjectileData()
        {
        }
    }

    [System.Serializable]
    public partial class ActionSetup
    {
        public ActionSetup()
        {
            // This share is added to distanceToTarget in Initialize, scaled by the first target's
            // collider half-width on x; with extents.x of 2 it adds 0.5.
            percentTargetRadius = 0.25f;
            // With PostMovement, PerformActionIn turns the attacker toward the target after moving
            // rather than before, and startAction turns it back after the return trip.
            attackerRotateInTiming = TimingOptions.PostMovement;
            attackerRotateOutTiming = TimingOptions.PostMovement;
        }
    }

    [System.Serializable]
    public partial class ActionMovement
    {
        public ActionMovement()
        {
        }
    }

    [System.Serializable]
    public partial class ActionAddons
    {
        public ActionAddons()
        {
        }
    }

    [System.Serializable]
    public partial class ActionSingleAddon
    {
        public ActionSingleAddon()
        {
        }
    }

    /* Public Methods */

    public bool IsFinished()
    {
        // This flag is set only on the last line of startAction; Update still waits for the
        // cutscene and the override before destroying the object.
        return actionFinished;
    }

    /* Private Methods */

    public IEnumerator Start()
    {
        // Initialize is guarded by isInitialized, so the second call inside startAction does not
        // scale distanceToTarget again.
        Initialize();
        if (autoStart)
        {
            // When autoStart is false, the action plays only if startAction is called from
            // elsewhere.
            yield return startAction();
            // This wait only delays the end of this coroutine; actionFinished is already set, and
            // Update handles teardown.
            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// Called from Initialize to decide whether cutscenes may play. It returns false when an
    /// override controller is attached, or in a raid event when the acting character has a
    /// BattleCharacter that is not a boss; otherwise it returns true.
    /// </summary>
    private bool PlayCutscene()
    {
        //automatically override playing cutscene if current action is overriden by any another action
        if (acOverride != null)
        {
            return false;
        }
        // is raid and not last boss
        if (BattleInitData.isRaidEvent)
        {
            // A character without a BattleCharacter passes the raid check, so the cutscene stays
            // allowed.
            BattleCharacter bc = character.GetComponent<BattleCharacter>();
            if (bc != null && !bc.character.isBoss)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The order is: guard, initialize, optional mask switch, start notifications, pre-delay,
    /// override start, intro addons, one hit path, return movement and rotation, then waits for the
    /// override, the end delay and pending hits. Each yield return runs its nested coroutine to
    /// completion before the next step.
    /// </summary>
    public IEnumerator startAction()
    {
        /*
         * There are no more opponents, so do not perform this action
         * This needs to be here in case the first of two simultaenous actions completed the battle,
         * just before the second action was about to start
         */
        if (character == null || targetChars == null || targetChars.Count == 0)
        {
            // The override controller is destroyed along with this object, the same pairing Update
            // uses when an action completes normally.
            GameObject.Destroy(this.gameObject);
            if (acOverride != null)
            {
                GameObject.Destroy(acOverride.gameObject);
            }
            yield break;
        }

        // Calling Initialize here covers startAction being invoked before Start has run; after
        // Start it is a no-op.
        Initialize();

        ShardOfWhispersMaskSwitcher shardMaskSwitcher = GetComponent<ShardOfWhispersMaskSwitcher>();
        if (shardMaskSwitcher != null)
        {
            // The mask switch finishes before any action event or skill-use proc fires.
            yield return shardMaskSwitcher.PerformMaskSwitch(this);
        }

        // Both notifications read targetChars[0]; the guard above ensures at least one target
        // exists.
        ActionStateHandler.StartingAction(character, targetChars);
        ProcOnSkillUseEffect.OnSkillUse(character, targetChars[0]);

        // Delays at or below the epsilon are skipped, so a zero delay does not cost a frame; the
        // same test gates every WaitForSeconds below.
        if (delays.preActionDelay > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(delays.preActionDelay);
        }

        ActionStateHandler.ActionEvent(character, targetChars[0], actionName, ActionStateHandler.ActionEvents.StartActionEvent);

        // The Unity object test is false when acOverride is null or destroyed. The override's
        // startAction(0) runs fully before this action's intro addons and hit path.
        if (acOverride)
        {
            yield return acOverride.startAction(0);
        }

        // With Start timing the cutscene launches before any movement; PostMovement timing is
        // handled inside each hit path once the character is in place.
        if (addons.cutSceneTiming == TimingOptions.Start)
        {
            launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
        }

        //start the animation on the char character
        foreach(ActionSingleAddon actionSingle in addons.introAddons)
        {
            // Intro addons are started without waiting. Each one uses its own delay and is spawned
            // on the acting character's transform.
            StartCoroutine(addBasicAddon(actionSingle.addon, actionSingle.delay, character.transform));
        }

        // individualTargetActions takes priority even when projectiles are set, because
        // doIndividualActions checks for projectiles itself. Otherwise, projectile settings select
        // the group projectile path, and no projectiles select doGroupAction.
        if (actionSetup.individualTargetActions)
        {
            yield return doIndividualActions();
        }
        else if (projectileSettings.Length > 0)
        {
            yield return doGroupProjectileAction();
        }
        else
        {
			yield return doGroupAction();
        }

        //return the action character back to the original location
        if (actionSetup.attackerRotateOutTiming == TimingOptions.Start)
        {
            // Start timing turns the attacker back before the return trip; PostMovement timing,
            // below, turns it after arriving.
            rotateToOriginalPositions();
        }

        // The return uses the same movement type as the approach. Walk walks back, ActionIn plays
        // the actionOut sequence, and any other type leaves the character where it is.
        if (actionSetup.movementType == IntroType.Walk)
        {
            yield return walk(startingCharPosition);
        }
        else if (actionSetup.movementType == IntroType.ActionIn)
        {
            yield return startActionOut(startingCharPosition);
        }

        if (actionSetup.attackerRotateOutTiming == TimingOptions.PostMovement)
        {
            rotateToOriginalPositions();
        }

        // Update steps the rotation each frame; this only waits for it to end.
        yield return waitForRotation();
		
		// This action does not finish until the override reports completion.
		while(acOverride != null && !acOverride.isOverrideCompleted())
		{
			yield return null;
		}

        if (delays.additionalEndOfActionDelay > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(delays.additionalEndOfActionDelay);
        }

        // waitingForHits counts setGetHitTriggerWithDelay coroutines that are still sleeping. Only
        // doGroupAction starts them, so in practice this loop waits only on that path.
        while (waitingForHits > 0)
        {
            yield return null;
        }

        // Update sees this flag on a later frame and tears down once the cutscene and the override
        // are done too.
        actionFinished = true;
    }

    /// <summary>
    /// Callers start this with StartCoroutine and then poll waitForActionIn. StartCoroutine runs
    /// the body up to its first yield at once, so the flag is already true when the caller's loop
    /// first checks it.
    /// </summary>
    private IEnumerator PerformActionIn(Vector3 actionPosition)
    {
        waitForActionIn = true;
        // Rotation is skipped when the character already stands on actionPosition, because there
        // is no direction to face.
        if (actionSetup.canAttackerRotate && actionSetup.attackerRotateInTiming == TimingOptions.Start && !Core.Util.VectorEquals(character.transform.position, actionPosition))
        {
            rotateToLookAtOpponent(character, actionPosition);
        }

        // Walk tweens straight to the spot, and ActionIn plays the actionIn jump; any other
        // movement type stays in place.
        if (actionSetup.movementType == IntroType.Walk)
        {
            yield return walk(actionPosition);
        }
        else if (actionSetup.movementType == IntroType.ActionIn)
        {
            yield return jump(actionPosition);
        }

        // This test uses the position after moving, so PostMovement rotation runs only when the
        // character is not on actionPosition, for example when the movement type is neither Walk
        // nor ActionIn.
        if (actionSetup.canAttackerRotate && actionSetup.attackerRotateInTiming == TimingOptions.PostMovement && !Core.Util.VectorEquals(character.transform.position, actionPosition))
        {
            rotateToLookAtOpponent(character, actionPosition);
        }
        // Clearing the flag releases the caller's polling loop.
        waitForActionIn = false;
    }

    /// <summary>
    /// doIndividualActions requests every index in turn, so each target is hit in the
    /// non-projectile individual mode.
    /// </summary>
    private IEnumerator doIndividualAction(int i)
    {
        // Each target gets its own approach point: distanceToTarget short of the target, on the
        // line back to the starting position.
        Vector3 actionPosition = getActionPosition(targetChars[i]);

        StartCoroutine(PerformActionIn(actionPosition));

        //wait until we are in position
        while (waitForActionIn)
        {
            yield return null;
        }

        if (addons.cutSceneTiming == TimingOptions.PostMovement)
        {
            launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
        }

        if(addons.otherAddons != null)
        {
            foreach(ActionSingleAddon singleAddon in addons.otherAddons)
            {
                // A one-element target list makes Target-cast addons land only on this target.
                playSingleAddon(singleAddon.addon, singleAddon.delay, new List<GameObject> { targetChars[i] });
            }
        }


        // The skill number selects the attack animation before the trigger starts it.
        battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);

        battleChar.TriggerAnimatorAction();

        /* Do not want to set the hit trigger in an Addon */
        foreach (ActionSingleAddon addon in addons.getHitAddons)
        {
            playSingleAddon(addon.addon, addon.delay, new List<GameObject> { targetChars[i] });
        }

        EffectProcessor processor = null;
        if(processors != null)
        {
            // processors is indexed by target index, so when it is set it needs an entry for every
            // index of targetChars.
            processor = processors[i];
        }

        // The wait is the largest addon delay, not the sum, because all hit coroutines run in
        // parallel. Delays of 0.2, 0.5 and 0.3 give a wait of 0.5.
        float totalAddonWait = 0.0f;
        for (int j = 0; j < addons.getHitAddons.Length; j++)
        {
            // Only the last addon in getHitAddons is flagged as the final hit on this target.
            StartCoroutine(handleAddonHitAddons(addons.getHitAddons[j], (j + 1) >= addons.getHitAddons.Length, targetChars[i], processor));

            if (addons.getHitAddons[j].delay > totalAddonWait)
            {
                totalAddonWait = addons.getHitAddons[j].delay;
            }
        }

        if (totalAddonWait > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(totalAddonWait);
        }

        //Delay Before Return
        if (delays.delayAfterGetHit > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(delays.delayAfterGetHit);
        }
    }

    /// <summary>
    /// Used when individualTargetActions and projectiles are both set. The character makes one
    /// approach, toward the first target, and projectileSettings[i].targetIndex picks the target of
    /// each projectile.
    /// </summary>
    private IEnumerator doIndividualProjectileAction()
    {
        Vector3 actionPosition = getActionPosition(targetChars[0]);
        StartCoroutine(PerformActionIn(actionPosition));

        //wait until we are in position
        while (waitForActionIn)
        {
            yield return null;
        }

        if (addons.cutSceneTiming == TimingOptions.PostMovement)
        {
            launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
        }

        // otherAddons are played once per target, each on a one-element list.
        for (int i = 0; i < targetChars.Count; i++)
        {
            if (addons.otherAddons != null)
            {
                foreach (ActionSingleAddon singleAddon in addons.otherAddons)
                {
                    playSingleAddon(singleAddon.addon, singleAddon.delay, new List<GameObject> { targetChars[i] });
                }
            }
        }

        battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);
        battleChar.TriggerAnimatorAction();

        float totalAddonWait = 0.0f;
        for (int i = 0; i < projectileSettings.Length; i++)
        {
            // Projectile i is paired with getHitAddons[i]. An out-of-range target index, or a
            // projectile with no matching hit addon, is logged and skipped.
            if (projectileSettings[i].targetIndex >= targetChars.Count)
            {
                Debug.LogError(Core.Str.Build("ActionController.doIndividualProjectileAction: Projectile target index out of range on action controller \"", gameObject.name, "\"."));
                continue;
            }
            
            if (i >= addons.getHitAddons.Length)
            {
                Debug.LogError(Core.Str.Build("ActionController.doIndividualProjectileAction: Action controller \"", gameObject.name, "\" has more projectiles than hits."));
                continue;
            }

            // createProjectile writes the flight time into getHitAddons[i].delay before its first
            // yield. The addon playback and the handleAddonHitAddons call below therefore read the
            // updated delay: a 0.2 launch delay plus 6 units at speed 12 gives 0.7.
            StartCoroutine(createProjectile(targetChars[projectileSettings[i].targetIndex], addons.getHitAddons[i], 0.0f, i));

            // Every hit addon is played on this projectile's target once per projectile, so a
            // target hit by two projectiles gets the full set twice.
            foreach (ActionSingleAddon singleAddon in addons.getHitAddons)
            {
                playSingleAddon(singleAddon.addon, singleAddon.delay, new List<GameObject> { targetChars[projectileSettings[i].targetIndex] });
            }

            EffectProcessor processor = null;
            if (processors != null)
            {
                processor = processors[projectileSettings[i].targetIndex];
            }
            // If this is the last projectile to hit this target, consider the action finished for this target.
            bool lastToHitTarget = true;
            // A later projectile aimed at the same target index means this one is not the final
            // hit. Target indexes 0, 1, 0 make only projectiles 1 and 2 final for their targets.
            for (int j = i + 1; j < projectileSettings.Length; ++j)
            {
                if (projectileSettings[j].targetIndex == projectileSettings[i].targetIndex)
                {
                    lastToHitTarget = false;
                    break;
                }
            }
            StartCoroutine(handleAddonHitAddons(addons.getHitAddons[i], lastToHitTarget, targetChars[projectileSettings[i].targetIndex], processor));

            // Like the other paths, this waits for the longest hit delay, which includes
            // projectile flight time.
            totalAddonWait = Mathf.Max(totalAddonWait, addons.getHitAddons[i].delay);
        }

        if (totalAddonWait > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(totalAddonWait);
        }

        //Delay Before Return
        if (delays.delayAfterGetHit > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(delays.delayAfterGetHit);
        }
    }

    private IEnumerator doIndividualActions()
    {
        // With projectiles there is one combined approach. Without them, each target is approached
        // and hit in turn, and each index finishes before the next one starts.
        if (null != projectileSettings && projectileSettings.Length > 0)
        {
            yield return doIndividualProjectileAction();
        }
        else
        {
            for (int i = 0; i < targetChars.Count; i++)
            {
                yield return doIndividualAction(i);
            }
        }
    }

    /// <summary>
    /// Waits for the addon delay (the projectile flight time when createProjectile has set it). It
    /// then raises a hit event, runs the caster and target effect processors, and triggers the
    /// target's reaction animation.
    /// </summary>
    private IEnumerator handleAddonHitAddons(ActionSingleAddon actionSingle, bool finalActionHit, GameObject targetChar, EffectProcessor processor)
    {
        if (actionSingle.delay > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(actionSingle.delay);
        }
        ActionStateHandler.ActionEvent(character, targetChar, actionName, ActionStateHandler.ActionEvents.HitEvent);

        bool finalSequenceHit = finalActionHit;

        /* Override exists? Make sure last target hit completes the sequence, otherwise we may continue
         * the sequence and never hit an enemy globally.
         * This check shouldn't happen if friendly target because that would set off the loop
         */
        if (acOverride != null && acOverride.HasTarget(targetChar) && targetChar.GetComponent<BattleCharacter>() != null && targetChar.GetComponent<BattleCharacter>().isHeroTeam != acOverride.character.GetComponent<BattleCharacter>().isHeroTeam)
        {
            // The final-sequence flag needs the override to be complete only when the override
            // also targets this enemy.
            finalSequenceHit = finalSequenceHit && acOverride.isOverrideCompleted();
        }

        // The caster processor is always given targetChars[0], not the target being hit, together
        // with the same final flags.
        if(casterProcessor != null && targetChars.Count > 0)
        {
            casterProcessor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChars[0].GetComponent<BattleCharacter>(), finalActionHit, finalSequenceHit);
        }

        if (processor != null)
        {
            // The per-target processor receives the target actually hit.
            processor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChar.GetComponent<BattleCharacter>(), finalActionHit, finalSequenceHit);
        }

        BattleChar targetBattleChar = targetChar.GetComponent<BattleChar>();
        // DeliverHit requires the target to carry a BattleChar.
        DeliverHit(targetBattleChar);
    }

    /// <summary>
    /// getHit triggers the hit animation on any target. getBuff triggers the buff animation only
    /// when the target is not the caster's own BattleChar, so self-buffs do not animate. Other
    /// trigger types do nothing.
    /// </summary>
    private void DeliverHit(BattleChar targetBattleChar)
    {
        if (actionSetup.getHitTrigger == getHitTriggerType.getHit)
        {
            targetBattleChar.TriggerAnimatorHit();
        }
        else if (actionSetup.getHitTrigger == getHitTriggerType.getBuff && targetBattleChar.GetInstanceID() != battleChar.GetInstanceID())
        {
            targetBattleChar.TriggerAnimatorBuff();
        }
    }

    private IEnumerator doGroupProjectileAction()
    {
        // MoveTowards steps from the targets' average position toward the start by at most
        // distanceToTarget. An average of (10,0,0), a start of (0,0,0) and a distance of 2 give
        // (8,0,0); if the start is closer than that, the result is the start itself.
        Vector3 actionPosition = Vector3.MoveTowards(getAverageActionPosition(), startingCharPosition, actionSetup.distanceToTarget);

        StartCoroutine(PerformActionIn(actionPosition));

        //wait until we are in position
        while (waitForActionIn)
        {
            yield return null;
        }

        if (addons.cutSceneTiming == TimingOptions.PostMovement)
        {
            launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
        }

        for (int i = 0; i < targetChars.Count; i++)
        {
            if (addons.otherAddons != null)
            {
                foreach (ActionSingleAddon singleAddon in addons.otherAddons)
                {
                    playSingleAddon(singleAddon.addon, singleAddon.delay, new List<GameObject> { targetChars[i] });
                }
            }
        }

        battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);
        battleChar.TriggerAnimatorAction();

        float totalAddonWait = 0.0f;
        for (int i = 0; i < targetChars.Count; ++i)
        {
            for (int j = 0; j < projectileSettings.Length; j++)
            {
                // Every projectile setting is fired at every target. Projectile j uses
                // getHitAddons[j], so getHitAddons must be at least as long as projectileSettings.
                StartCoroutine(createProjectile(targetChars[i], addons.getHitAddons[j], 0.0f, j));
            }            

            foreach (ActionSingleAddon singleAddon in addons.getHitAddons)
            {
                playSingleAddon(singleAddon.addon, singleAddon.delay, new List<GameObject> { targetChars[i] });
            }

            EffectProcessor processor = null;
            if(processors != null)
            {
                processor = processors[i];
            }

            float getHitAddonsTotalDelay = 0.0f;
            for (int j = 0; j < addons.getHitAddons.Length; j++)
            {
                // The hit coroutines start after this target's projectiles, so they read the
                // flight times just written into the shared addons. Each later target's
                // projectiles overwrite those delays for that target's hits.
                StartCoroutine(handleAddonHitAddons(addons.getHitAddons[j], j == (addons.getHitAddons.Length - 1), targetChars[i], processor));

                getHitAddonsTotalDelay = Mathf.Max(getHitAddonsTotalDelay, addons.getHitAddons[j].delay);
            }

            // The overall wait is the longest hit delay across all targets.
            totalAddonWait = Mathf.Max(totalAddonWait, getHitAddonsTotalDelay);
        }

        if (totalAddonWait > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(totalAddonWait);
        }

        //Delay Before Return
        if (delays.delayAfterGetHit > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(delays.delayAfterGetHit);
        }
    }

    private IEnumerator doGroupAction()
    {
        /*
         * Calculate the position in which to move the character to
         * This uses the average position of all targets
         */
        Vector3 actionPosition = Vector3.MoveTowards(getAverageActionPosition(), startingCharPosition, actionSetup.distanceToTarget);

        StartCoroutine(PerformActionIn(actionPosition));

        //wait until we are in position
        while (waitForActionIn)
        {
            yield return null;
        }

        if (addons.cutSceneTiming == TimingOptions.PostMovement)
        {
            launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
        }

        battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);

        battleChar.TriggerAnimatorAction();

        float maxDelay = 0.0f;

        List<int> hitAlready = new List<int>(targetChars.Count);
        for (int n = 0; n < targetChars.Count; ++n)
        {
            // processors, when set, is indexed by the same n as targetChars.
            GameObject targetChar = targetChars[n];

            EffectProcessor processor = null;
            if(processors != null)
            {
                processor = processors[n];
            }

            /* Do not want to set the hit trigger in an Addon */
            foreach (ActionSingleAddon addon in addons.getHitAddons)
            {
                playSingleAddon(addon.addon, addon.delay, new List<GameObject> { targetChar });
            }

            foreach (ActionSingleAddon addon in addons.otherAddons)
            {
                playSingleAddon(addon.addon, addon.delay, new List<GameObject> { targetChar });
            }

            BattleChar targetBattleChar = targetChar.GetComponent<BattleChar>();
            for (int i = 0; i < addons.getHitAddons.Length; ++i)
            {
                //Calculate a random delay between 0 and randomGroupHitDelay
                float randomDelay = Random.Range(0, delays.randomGroupHitDelay);
                // Each hit on each target gets its own random offset between 0 and
                // randomGroupHitDelay, so group hits land staggered rather than all at once.
                float singleDelay = randomDelay;
                // maxDelay keeps only the largest random offset, not the addon delay. Hits still
                // sleeping when this coroutine ends are waited for through waitingForHits in
                // startAction.
                if (singleDelay > maxDelay)
                    maxDelay = singleDelay;

                //set a random delay to play sound effect for each target during event time
                float delayToPlay = singleDelay + addons.getHitAddons[i].delay;

                // LastIndexOf gives the last slot that holds this target. When targetChars lists
                // an object twice, only its last occurrence gets the final hit: for targets A, B,
                // A, n=2 is final for A and n=1 is final for B.
                int index = targetChars.LastIndexOf(targetChar);
                bool finalActionHit = (i == (addons.getHitAddons.Length - 1) && (index == n));

                // setGetHitTriggerWithDelay counts itself in waitingForHits while it waits.
                StartCoroutine(setGetHitTriggerWithDelay(targetBattleChar, delayToPlay, targetChar, processor, finalActionHit));
            }

            hitAlready.Add(targetChar.GetInstanceID());
        }

        // The wait is the largest random offset plus delayAfterGetHit. Offsets of 0.1 and 0.4 with
        // an after-hit delay of 0.3 wait 0.7 seconds.
        if (maxDelay + delays.delayAfterGetHit > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(maxDelay + delays.delayAfterGetHit);
        }
    }

    private void playAddons(ActionBasicAddon[] addons, float[] delays, List<GameObject> targets)
    {
        int i;
        for (i = 0; i < addons.Length; ++i)
        {
            ActionBasicAddon addon = addons[i];
            float delay = addons[i].startDelay;
            playSingleAddon(addon, delay, targets);
        }
    }

    /// <summary>
    /// A null addon is ignored. A Target-cast addon spawns once per object in targets; any other
    /// castOn value spawns a single copy on the acting character.
    /// </summary>
    private void playSingleAddon(ActionBasicAddon addon, float delay, List<GameObject> targets)
    {
        if (addon == null)
        {
            return;
        }

        if (addon.castOn == ActionBasicAddon.CastOn.Target)
        {
            foreach (GameObject target in targets)
            {
                StartCoroutine(addBasicAddon(addon, delay, target.transform));
            }
        }
        else
        {
            StartCoroutine(addBasicAddon(addon, delay, character.transform));
        }
    }

    private IEnumerator addBasicAddon(ActionBasicAddon addon, float getHitDelay, Transform target)
    {
        if (addon == null)
        {
            yield break;
        }

        /* Need to make sure the addon is attached to the bone */
        Transform attachTo = null;

        // An empty attachTo leaves the addon unparented, at the target's position and rotation at
        // spawn time.
        if (!addon.attachTo.Equals(string.Empty))
        {
            attachTo = findChildByName(addon.attachTo, target);      
        }


        /* Calculate Delay */
        float delay = getHitDelay + addon.startDelay;

        // The total wait is the caller's delay plus the addon's own startDelay: 0.5 and 0.2 wait
        // 0.7 seconds.
        if (delay > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(delay);
        }

        // Position and rotation are taken after the delay, so the addon follows wherever the
        // target has moved by then.
        ActionBasicAddon createdAddon = Instantiate<ActionBasicAddon>(addon, target.position, target.rotation);

        if ((attachTo != null) && (createdAddon != null))
        {
            // Parenting to the bone and then zeroing local position and rotation makes the addon
            // sit on that bone and follow it.
            createdAddon.transform.parent = attachTo;
            createdAddon.transform.localPosition = Vector3.zero;
            createdAddon.transform.localEulerAngles = Vector3.zero;
        }

        BattleChar targetBattleChar = target.GetComponent<BattleChar>();
        // The target must carry a BattleChar. For a flipped character, the addon is turned 180
        // degrees on y and mirrored on z.
        if(targetBattleChar.wasCharFlipped() && createdAddon.flipIfCharFlipped)
        {
            createdAddon.transform.localEulerAngles = new Vector3(createdAddon.transform.localEulerAngles.x, createdAddon.transform.localEulerAngles.y + 180.0f, createdAddon.transform.localEulerAngles.z);

            createdAddon.transform.localScale = new Vector3(createdAddon.transform.localScale.x, createdAddon.transform.localScale.y, createdAddon.transform.localScale.z * -1.0f);
        }
    }

    /// <summary>
    /// GetComponentsInChildren includes the parent itself and skips inactive children. The first
    /// exact, case-sensitive match in Unity's returned order wins, and null is returned when
    /// nothing matches.
    /// </summary>
    private Transform findChildByName(string name, Transform parent)
    {
        var allChildren = parent.GetComponentsInChildren<Transform>();

        foreach (var item in allChildren) {
            if (item.name.Equals(name)) {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Fires projectileSettings[projectileIndex] at one target. A null addon, an index past the
    /// settings array, or a missing projectile prefab ends the coroutine with no effect and leaves
    /// addon.delay untouched.
    /// </summary>
    public IEnumerator createProjectile(GameObject target, ActionSingleAddon addon, float additionalDelay = 0.0f, int projectileIndex = 0)
    {
        if (addon == null)
        {
            yield break;
        }
        
        if(projectileIndex >= projectileSettings.Length)
        {
            yield break;
        }

        /* Make sure the projectile is not null */
        if (projectileSettings[projectileIndex].projectile == null)
        {
            yield break;
        }

        Vector3 destination;

        // The destination is chosen in this order: a destinationBone found with Transform.Find
        // under the target, then the target's BattleChar midMarker, then the target's root
        // position.
        if (projectileSettings[projectileIndex].destinationBone != null && projectileSettings[projectileIndex].destinationBone != string.Empty && target.transform.Find(projectileSettings[projectileIndex].destinationBone) != null)
        {
            Transform targetBone = target.transform.Find(projectileSettings[projectileIndex].destinationBone);

            /* If targetBone was found, use it as destination. Otherwise default to target character root */
            if (targetBone != null)
            {
                destination = targetBone.position;
            }
            else
            {
                Debug.LogWarning(string.Format("{0}.ActionController.createProjectile: Could not find a bone named {1}.", gameObject.name, projectileSettings[projectileIndex].originBone));
                destination = target.transform.position;
            }
        }
        else if (projectileSettings[projectileIndex].targetMidMarker)
        {
            BattleChar bc = target.GetComponent<BattleChar>();
            // targetMidMarker requires the target to have a BattleChar with a midMarker assigned.
            destination = bc.midMarker.position;
        }
        else
        {
            destination = target.transform.position;
        }

        float distance = Vector3.Distance(character.transform.position, destination);
        // Flight time is distance over projectileSpeed, measured from the caster's root even when
        // an origin bone is used. Added to the launch delays, it becomes addon.delay before any
        // yield: 6 units at speed 12 is 0.5, plus a 0.2 projectileDelay gives 0.7.
        float distanceTime = distance / projectileSettings[projectileIndex].projectileSpeed;

        //set the total time to hit the target to the addon
        addon.delay = projectileSettings[projectileIndex].projectileDelay + additionalDelay + distanceTime;

        // This launch wait is projectileDelay plus additionalDelay; the flight time is waited
        // separately after spawning.
        if (projectileSettings[projectileIndex].projectileDelay + additionalDelay > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(projectileSettings[projectileIndex].projectileDelay + additionalDelay);
        }

        Vector3 origin;

        // The origin is read after the launch wait, so it reflects the caster's pose at release. A
        // missing origin bone is logged, and the projectile falls back to the caster's root.
        if (projectileSettings[projectileIndex].originBone.Equals(string.Empty))
        {
            origin = character.transform.position;
        }
        else
        {
            Transform characterFromBone = Core.Util.FindInTransformChildren(character.transform, projectileSettings[projectileIndex].originBone);

            if (characterFromBone != null)
            {
                origin = characterFromBone.position;
            }
            else
            {
                Debug.LogError(string.Format("{0}.ActionController.createProjectile: Could not find a bone named {1}.", gameObject.name, projectileSettings[projectileIndex].originBone));
                origin = character.transform.position;
            }
        }

        ActionProjectile createdProjectile = Instantiate<ActionProjectile>(projectileSettings[projectileIndex].projectile);

        // The projectile gets the same flight time used for addon.delay, so it arrives about when
        // the paired hit coroutine fires.
        createdProjectile.setup(origin, destination, projectileSettings[projectileIndex].projectileArc, distanceTime);

        ActionStateHandler.ActionEvent(character, target, actionName, ActionStateHandler.ActionEvents.ProjectileEvent);

        if (distanceTime > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(distanceTime);
        }

        if (createdProjectile == null)
        {
            GameObject.Destroy(createdProjectile.gameObject);
        }
        else
        {
            // impact is called once the full flight time has passed.
            createdProjectile.impact();
        }
    }

    /// <summary>
    /// The counter goes up before the wait and down on waking, so startAction can tell that hits
    /// are still pending and Update can report them. Apart from the counter, the hit handling
    /// matches handleAddonHitAddons.
    /// </summary>
    private IEnumerator setGetHitTriggerWithDelay(BattleChar targetBattleChar, float delay, GameObject targetChar, EffectProcessor processor, bool finalActionHit)
    {
        waitingForHits++;
        if (delay > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(delay);
        }
        waitingForHits--;

        ActionStateHandler.ActionEvent(character, targetChar, actionName, ActionStateHandler.ActionEvents.HitEvent);

        bool finalSequenceHit = finalActionHit;

        /* Override exists? Make sure last target hit completes the sequence, otherwise we may continue
         * the sequence and never hit an enemy globally.
         * This check shouldn't happen if friendly target because that would set off the loop
         */
        if (acOverride != null && acOverride.HasTarget(targetChar) && targetChar.GetComponent<BattleCharacter>() != null && targetChar.GetComponent<BattleCharacter>().isHeroTeam != acOverride.character.GetComponent<BattleCharacter>().isHeroTeam)
        {
            // For an enemy also targeted by the override, the final-sequence flag also needs the
            // override to be complete.
            finalSequenceHit = finalSequenceHit && acOverride.isOverrideCompleted();
        }

        if (casterProcessor != null && targetChars.Count > 0)
        {
            // As in handleAddonHitAddons, the caster processor is given the first target, not the
            // one being hit.
            casterProcessor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChars[0].GetComponent<BattleCharacter>(), finalActionHit, finalSequenceHit);
        }

        if (processor != null)
        {
            processor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChar.GetComponent<BattleCharacter>(), finalActionHit, finalSequenceHit);
        }

        DeliverHit(targetBattleChar);
    }

    private IEnumerator startActionOut(Vector3 targetPosition)
    {
        // The action number is reset to 0 before the actionOut trigger fires.
        battleChar.SetAnimatorActionNum(0);

        battleChar.SetAnimatorTriggerByName(actionSetup.actionOut.triggerName);

        /* Wait out the startTime */
        yield return new WaitForSeconds(actionSetup.actionOut.startTime);

        // The whole return takes startTime + movementTime + endTime, with the linear tween in the
        // middle part: 0.2, 0.5 and 0.3 take 1.0 second.
        character.transform.DOMove(targetPosition, actionSetup.actionOut.movementTime).SetEase(Ease.Linear);
        yield return new WaitForSeconds(actionSetup.actionOut.movementTime + actionSetup.actionOut.endTime);
    }

    private IEnumerator jump(Vector3 targetPosition)
    {
        // Same timing scheme as startActionOut, using the actionIn settings and without resetting
        // the action number.
        battleChar.SetAnimatorTriggerByName(actionSetup.actionIn.triggerName);

        /* Wait out the startTime */
        yield return new WaitForSeconds(actionSetup.actionIn.startTime);

        character.transform.DOMove(targetPosition, actionSetup.actionIn.movementTime).SetEase(Ease.Linear);
        yield return new WaitForSeconds(actionSetup.actionIn.movementTime + actionSetup.actionIn.endTime);
    }

    private IEnumerator walk(Vector3 targetPosition)
    {
        float distance = Vector3.Distance(character.transform.position, targetPosition);

        // Within 0.1 units the method returns at once, with no animation and no snap to the
        // target.
        if (distance <= 0.1f)
        {
            yield break;
        }

        // Walk time is distance over walkSpeed: 3 units at speed 6 take 0.5 seconds.
        float walkTime = distance / actionSetup.walkSpeed;

        // The character turns to face the destination over 0.25 seconds, on the y axis only, while
        // it starts moving.
        character.transform.DOLookAt(targetPosition, 0.25f, AxisConstraint.Y);

        character.transform.DOMove(targetPosition, walkTime).SetEase(Ease.Linear);

        battleChar.SetAnimatorTriggerByName("startWalk");
        yield return new WaitForSeconds(walkTime);

        battleChar.SetAnimatorTriggerByName("stopWalk");
        // Snapping to the exact target after the tween means the position check in PerformActionIn
        // finds the character on the spot.
        character.transform.position = targetPosition;
    }

    private void rotateToLookAtOpponent(GameObject c1, Vector3 lookAtPos)
    {
        Vector3 diff = lookAtPos - c1.transform.position;
        // Near-zero offsets are skipped because LookRotation needs a non-zero direction. The full
        // offset is used, so a height difference also tilts the look rotation.
        if (diff.sqrMagnitude < Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            return;
        }

        characterRotation.StartAnimationTo(Quaternion.LookRotation(diff.normalized, Vector3.up));
    }

    private void rotateToOriginalPositions()
    {
        characterRotation.StartAnimationFrom();
    }

    private IEnumerator waitForRotation()
    {
        // The null check covers a call made before Initialize has created characterRotation.
        while (null != characterRotation && characterRotation.IsAnimating())
        {
            yield return null;
        }
    }

    Vector3 getActionPosition(GameObject targetChar)
    {
        // Steps from the target toward the start by at most distanceToTarget. A target at (5,0,0),
        // a start at (0,0,0) and a distance of 1.5 give (3.5,0,0).
        return Vector3.MoveTowards(targetChar.transform.position, startingCharPosition, actionSetup.distanceToTarget);
    }

    Vector3 getAverageActionPosition()
    {
        Vector3 averagePosition = new Vector3(0.0f, 0.0f, 0.0f);

        foreach (GameObject i in targetChars)
        {
            averagePosition += i.transform.position;
        }

        // Summed positions are divided by the target count. Targets at (2,0,4) and (4,0,0) average
        // to (3,0,2).
        averagePosition /= targetChars.Count;

        return averagePosition;
    }

    public void launchCutScene(CutScene2 cutscenePrefab, bool cutSceneRotationFixed)
    {
        // cutsceneStarted is set before the early return, so Update can release the action even
        // when no cutscene is created.
        cutsceneStarted = true;
        // An action shows at most one cutscene; further calls, a null prefab or playCutScene
        // turned off all return here.
        if (cutscenePrefab == null || activeCutScene != null || !playCutScene)
        {
            return;
        }

        activeCutScene = GameObject.Instantiate<CutScene2>(cutscenePrefab);

        activeCutScene.involvedCharacters.Add(character);
        // This action's own targets are added as they are. The override's character is added
        // unchecked, while the override's targets are added only if not already present.
        activeCutScene.involvedCharacters.AddRange(targetChars);
        if (acOverride != null)
        {
            activeCutScene.involvedCharacters.Add(acOverride.character);
            for (int i = 0; i < acOverride.targetChars.Count; i++)
            {
                if (!activeCutScene.involvedCharacters.Contains(acOverride.targetChars[i]))
                {
                    activeCutScene.involvedCharacters.Add(acOverride.targetChars[i]);
                }
            }
        }
        activeCutScene.charTransform = character.transform;
        activeCutScene.targetTransform = targetChars[0].transform;

        // The cutscene faces the direction from the starting position to the first target. A fixed
        // rotation or a zero offset uses the origin rotation of characterRotation, or the
        // character's current rotation if there is none.
        Vector3 position = targetChars[0].transform.position - startingCharPosition;
        if (cutSceneRotationFixed || Core.Util.VectorEquals(position, Vector3.zero))
        {
            activeCutScene.fixedRotation = (characterRotation == null)
                ? character.transform.rotation
                : characterRotation.GetOriginRotation();
        }
        else
        {
            activeCutScene.fixedRotation = Quaternion.LookRotation(position.normalized);
        }

        activeCutScene.startCutScene();
    }

    private void Initialize()
    {
        if (isInitialized)
        {
            return;
        }

        isInitialized = true;

        // Actions pool have generated (Clone) name, strip it off to make sure everything works.
        var arr = gameObject.name.Split('_');
        // The object name must split on '_' into exactly two parts. The second part, minus
        // "(Clone)" and surrounding whitespace, becomes actionName; any other name logs an error
        // and leaves actionName unchanged.
        if (arr.Length == 2)
        {
            actionName = arr[1]; // Used in Start() but need to do it before the start happens.
            actionName = actionName.Replace("(Clone)", string.Empty);
            actionName = actionName.Trim();
        }
        else
        {
            UnityEngine.Debug.LogError(gameObject.name + "." + this.GetType().Name + ".Start(): ActionController name is not valid.");
        }

        // This can only turn playCutScene off, never on.
        if (!PlayCutscene())
        {
            playCutScene = false;
        }

        battleChar = character.GetComponent<BattleChar>();

        // distanceToTarget is changed in place, which is why Initialize must run only once. A
        // distance of 1.5 on a character with z scale 2 becomes 3.0; a target collider with
        // extents.x of 2 at the default 0.25 then adds 0.5, for 3.5.
        actionSetup.distanceToTarget *= character.transform.localScale.z;
        // Only the first target's collider widens the distance, even in the individual and group
        // paths.
        Collider targetCollider = targetChars[0].GetComponent<Collider>();
        if (targetCollider != null)
        {
            actionSetup.distanceToTarget += actionSetup.percentTargetRadius * targetCollider.bounds.extents.x;
        }
        // Captured once and used for the approach points, the return trip and the cutscene
        // direction.
        startingCharPosition = character.transform.position;
        // The rotation animation is built from the character's transform at this moment, and it is
        // what startAction turns back through at the end.
        characterRotation = new CurvedRotationAnimation(character.transform, actionSetup.attackerRotationCurves);
    } // ! Initialize()

    void Update()
    {
        // The rotation is stepped here every frame while it animates; waitForRotation only polls
        // it.
        if (null != characterRotation && characterRotation.IsAnimating())
        {
            characterRotation.UpdateAnimation();
        }

        if (battleChar == null)
        {
            return;
        }

        if (cutsceneStarted && !cutsceneFinished)
        {
            // The cutscene counts as finished once it is gone or done and the camera has stopped
            // animating.
            if (activeCutScene == null || activeCutScene.isDone)
            {
                if (!CameraMovementController.Get().IsInAnimation())
                {
                    cutsceneFinished = true;
                }
            }
        }

		if (!overrideFinished) 
		{
			// overrideFinished latches true once the override is absent or complete, and is not
			// checked again.
			if(acOverride == null || acOverride.isOverrideCompleted())
			{
				overrideFinished = true;
			}
		}

        if (actionFinished && cutsceneFinished && overrideFinished)
        {

            // Hits still waiting at teardown are only logged; they are not waited for here.
            if (waitingForHits > 0)
            {
                Debug.LogError(string.Format("{0}.ActionController.Update: Delay on {1} hit(s) is set such that the action ends before the all hits are delivered. Increase duration of action or reduce hit delay.", this.gameObject.name, waitingForHits));
            }

            // Teardown resets the animator action number, sends the end-of-action notification,
            // and destroys this object and any override controller together.
            battleChar.SetAnimatorActionNum(0);
            ActionStateHandler.EndingAction(character);

            GameObject.Destroy(this.gameObject);
            if (acOverride != null)
            {
                GameObject.Destroy(acOverride.gameObject);
            }
        }
    }
}
