using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// The two steps the reward coroutines wait on: one reward on the big card, and the summary of the
// small copies at the end.
public partial class RewardSequenceScreen
{
    // Shows the reward that the calling Do* coroutine set on the card: the screen fades in, the texts
    // slide to their place, the counter zoops and the card graphics come up (at once after a tap).
    // The next reward waits for a tap or a skip; unless final, the card is then taken down again.
    private IEnumerator DisplayReward(bool final)
    {
        this.MousePressed = false;
        this.hero = this.rewardCardItem.HeroGO.activeSelf;
        this.cg.DOKill(true);
        this.cg.DOFade(1f, ZoopAnimation.ZOOP_DURATION);
        this.textAreaPosition.DOKill(true);
        this.textAreaPosition.localPosition = this.initialTextAreaPosition;
        this.textAreaPosition.DOLocalMoveX(this.titleTextXPosition, ZoopAnimation.ZOOP_DURATION, false).SetEase(Ease.InBounce);
        this.zoopCounterTextGO.SetActive(true);
        ZoopAnimation.StartZoop(this.zoopCounterTextGO, true);
        if (this.hero)
        {
            this.heroTokenFillMenu.gameObject.SetActive(true);
            this.heroTokenFillMenu.Initialize(this.currentCharacter, this.currentTokenQty);
        }
        yield return base.StartCoroutine(this.DelayCanvasEnableTrue(true));

        yield return new WaitUntil(() => this.MousePressed || this.skipAll);
        this.MousePressed = false;
        if (final)
        {
            yield break;
        }
        this.EnableCardGFX(false);
        this.zoopCounterTextGO.SetActive(false);
        if (this.hero)
        {
            this.heroTokenFillMenu.gameObject.SetActive(false);
        }
        this.hero = false;
        this.cg.DOKill(true);
        this.cg.alpha = 0f;
    }

    // Shows every small copy, scaled for their number and the screen's shape (the tables cover 5 to
    // 13 copies), one zoop after another until a tap skips the rest; the next tap ends the summary.
    private IEnumerator DoFinalSequence()
    {
        this.isFinalSequence = true;
        this.skipFinal = false;
        this.MousePressed = false;
        this.EnableCardGFX(false);
        this.cg.DOKill(true);
        this.cg.alpha = 0f;

        Dictionary<int, float> scales = this.rewardCardScales43;
        if (this.currentAspect == Aspect.asp169)
        {
            scales = this.rewardCardScales169;
        }
        else if (this.currentAspect == Aspect.asp1610)
        {
            scales = this.rewardCardScales1610;
        }
        float scale = scales[Mathf.Clamp(this.finalRewards.Count, 5, 13)];

        foreach (RewardCardItem item in this.finalRewards)
        {
            if (item == null)
            {
                continue;
            }
            item.transform.localScale = Vector3.one * scale;
            item.gameObject.SetActive(true);
            if (!this.skipFinal)
            {
                ZoopAnimation.StartZoop(item.gameObject, true);
                yield return new WaitForSeconds(ZoopAnimation.ZOOP_DURATION);
            }
        }

        this.MousePressed = false;
        yield return new WaitUntil(() => this.MousePressed);
        this.isFinalSequence = false;
    }
}
