/*
 * Plays a one-shot token-steal effect. Each Play method activates the object, picks the success or
 * failed Spine animation, shows either the hero image with the caption above or the caption on
 * top, and schedules the object's destruction after GameUtil.CalculateEffectLifetime, so one
 * instance serves a single play.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using DG.Tweening;

public partial class StealTokenFX: MonoBehaviour
{
    // ------------------------------------------------------------------------
	public void PlaySuccess(string text, string heroImage)
	{
        gameObject.SetActive(true);
        skeletonAnimation.AnimationName = "Steal_Token";
        heroMask.SetActive(true);
        heroSprite.SetSprite(heroImage);
        aboveText.gameObject.SetActive(true);
        aboveText.text = text;
        onTopText.gameObject.SetActive(false);

        Destroy(gameObject, GameUtil.CalculateEffectLifetime(gameObject));
	}

    // ------------------------------------------------------------------------
	public void PlayFailure(string text)
	{
        gameObject.SetActive(true);
        skeletonAnimation.AnimationName = "Steal_Token_Failed";
        heroMask.SetActive(false);
        aboveText.gameObject.SetActive(false);
        onTopText.gameObject.SetActive(true);
        onTopText.text = text;

        Destroy(gameObject, GameUtil.CalculateEffectLifetime(gameObject));
	}
}
