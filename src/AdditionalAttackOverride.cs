/*
 * Runs a second combo action alongside an initial action and delays the combo so their hits line
 * up. startAction estimates when each action would hit from its movement, delays, projectiles and
 * hit addons, then starts startOverride with the resulting delay. startOverride waits, shows combo
 * text and plays a sound, launches every addon, and runs the override controller until that
 * controller is destroyed, with overrideCompleted false throughout. Initialize, called from Awake,
 * must have created the override controller from actionPrefab before startAction runs.
 */
using System;
using System.Collections;
using UnityEngine;
using Core;

public partial class AdditionalAttackOverride : ACOverride
{
    [Serializable]
	public partial class ActionSingleAddon
	{ }

	/// <summary>
	/// Starting with an empty array lets the addon loop in startOverride run with nothing
	/// configured.
	/// </summary>
	public AdditionalAttackOverride()
	{
    	addons = new ActionSingleAddon[0];
	}

	public void Initialize()
	{
		// A controller is created only when a prefab is set and none exists yet, so repeated calls
		// keep the first instance.
		if (!(actionPrefab == null) && !(overrideActionController != null))
		{
			overrideActionController = Instantiate(actionPrefab);
			// The copy must not start itself; startOverride calls its startAction explicitly once
			// the delay has passed.
			overrideActionController.playCutScene = false;
			overrideActionController.autoStart = false;
		}
	}

	private void Awake()
	{
		Initialize();
	}

	public override IEnumerator startAction(int targetIndex)
	{
		// Positions are sampled before the frame wait; the combo uses this override's character
		// and the initial action uses ac's character.
		Vector3 targetPosition = ac.targetChars[targetIndex].transform.position;
		Vector3 comboCharacterPosition = character.transform.position;
		Vector3 initialCharacterPosition = ac.character.transform.position;
		yield return new WaitForEndOfFrame();
		float comboActionDelay = 0f;
		float initialActionDelay = 0f;
		// When the combo lands as hits (getHit), its first hit is lined up after the initial action's last hit;
		// otherwise the combo's last hit follows the initial first hit. Example: initial 1.2s,
		// combo 0.5s gives a delay of 0.7s plus five frames; a negative result is clamped to 0.
		if (overrideActionController.actionSetup.getHitTrigger == getHitTriggerType.getHit)
		{
			float estimatedComboHitDelay = EstimateHitDelay(overrideActionController, false, comboCharacterPosition, targetPosition);
			float estimatedInitialHitDelay = EstimateHitDelay(ac, true, initialCharacterPosition, targetPosition);
			comboActionDelay = Mathf.Max(0f, estimatedInitialHitDelay - estimatedComboHitDelay + ADDITIONAL_HIT_DELAY);
		}
		else
		{
			float estimatedComboHitDelay = EstimateHitDelay(overrideActionController, true, comboCharacterPosition, targetPosition);
			float estimatedInitialHitDelay = EstimateHitDelay(ac, false, initialCharacterPosition, targetPosition);
			comboActionDelay = Mathf.Max(0f, estimatedInitialHitDelay - estimatedComboHitDelay + ADDITIONAL_HIT_DELAY);
		}
		// The combo runs in its own coroutine, so startAction does not wait for it to finish.
		StartCoroutine(startOverride(comboActionDelay));
		yield return new WaitForEndOfFrame();
		if (initialActionDelay > Util.LOWEST_PRECISION_EPSILON)
		{
			yield return new WaitForSecondsRealtime(BUFFER_TIME);
			yield return new WaitForSeconds(initialActionDelay);
		}
	}

	private void PlayComboText()
	{
		if (!playComboText)
		{
			return;
		}
		Vector3 pos = Vector2.one * 0.5f;
		string fontType = "default";
		string s = I2.Loc.ScriptLocalization.TXT_SCRIPTS_BattleUI_FriendshipCombo.ToUpper();
		int uniqueId = character.GetInstanceID();
		// The counter rises only when the text is actually shown.
		BattleInitData.friendshipCombosDone++;
		BattleTextManager.StartScreenText(pos, fontType, s, uniqueId);
	}

	private IEnumerator startOverride(float delay)
	{
		// A delay at or below epsilon skips both waits; otherwise a five-frame unscaled buffer
		// comes before the scaled delay.
		if (delay > Util.LOWEST_PRECISION_EPSILON)
		{
			yield return new WaitForSecondsRealtime(BUFFER_TIME);
			yield return new WaitForSeconds(delay);
		}
		PlayComboText();
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_friendshipcombo");
		overrideCompleted = false;
		foreach (ActionSingleAddon singleAddon in addons)
		{
			// Each addon runs in its own coroutine at this character's transform, alongside the
			// override action.
			StartCoroutine(addBasicAddon(singleAddon.addon, singleAddon.delay, character.transform));
		}
		yield return overrideActionController.startAction();
		// Completion is tied to the controller being destroyed, which Unity's null check reports
		// as null, not to its startAction returning.
		while (overrideActionController != null)
		{
			yield return null;
		}
		overrideCompleted = true;
	}

	/// <summary>
	/// Sums intro movement time, the pre-action and group hit delays, then adds the latest
	/// (lastHit) or earliest arrival. Example: Walk over 6 units at walkSpeed 3 gives 2s;
	/// projectiles with delay 0.1 and speeds 12 and 6 arrive at 0.6s and 1.1s, so lastHit adds 1.1
	/// and otherwise 0.6.
	/// </summary>
	private float EstimateHitDelay(ActionController actionController, bool lastHit, Vector3 characterPosition, Vector3 targetPosition)
	{
		float hitDelay = 0f;
		float distance = Vector3.Distance(characterPosition, targetPosition);
		if (actionController.actionSetup.movementType == ActionController.IntroType.ActionIn)
		{
			hitDelay += actionController.actionSetup.actionIn.startTime;
			hitDelay += actionController.actionSetup.actionIn.movementTime;
			hitDelay += actionController.actionSetup.actionIn.endTime;
		}
		else if (actionController.actionSetup.movementType == ActionController.IntroType.Walk)
		{
			hitDelay += distance / actionController.actionSetup.walkSpeed;
		}
		hitDelay += actionController.delays.preActionDelay;
		hitDelay += actionController.delays.randomGroupHitDelay;
		if (actionController.projectileSettings.Length > 0)
		{
			// The seed of 0 suits the maximum search and MaxValue suits the minimum search.
			float projectileDelay = lastHit ? 0f : float.MaxValue;
			foreach (ActionController.ActionProjectileData projectile in actionController.projectileSettings)
			{
				float arrivalDelay = projectile.projectileDelay + distance / projectile.projectileSpeed;
				if ((lastHit && arrivalDelay > projectileDelay) || (!lastHit && arrivalDelay < projectileDelay))
				{
					projectileDelay = arrivalDelay;
				}
			}
			hitDelay += projectileDelay;
		}
		else if (actionController.addons.getHitAddons.Length > 0)
		{
			// Hit addons are used only when there are no projectiles, and their timing ignores
			// distance.
			float addonDelay = lastHit ? 0f : float.MaxValue;
			foreach (ActionController.ActionSingleAddon hitAddon in actionController.addons.getHitAddons)
			{
				if ((lastHit && hitAddon.delay > addonDelay) || (!lastHit && hitAddon.delay < addonDelay))
				{
					addonDelay = hitAddon.delay;
				}
			}
			hitDelay += addonDelay;
		}
		return hitDelay;
	}
	/// <summary>
	/// Five frames, converted by Util.FramesToSeconds.
	/// </summary>
	private static readonly float ADDITIONAL_HIT_DELAY =
		Util.FramesToSeconds(5);
	private static readonly float BUFFER_TIME = Util.FramesToSeconds(5);
}
