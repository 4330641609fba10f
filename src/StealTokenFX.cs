/*
 * Shows a one-shot steal result effect. PlaySuccess plays the Steal_Token Spine animation with the
 * hero image and text above it, while PlayFailure plays Steal_Token_Failed with the mask hidden
 * and text on top. Each call activates the object and schedules its destruction after the lifetime
 * GameUtil.CalculateEffectLifetime returns.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class StealTokenFX : MonoBehaviour
{
    public SkeletonAnimation skeletonAnimation;
    public GameObject heroMask;
    public SpriteSwapper heroSprite;
    public Text aboveText;
    public Text onTopText;

	public void PlaySuccess( string text, string heroImage )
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

    public void PlayFailure( string text )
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
