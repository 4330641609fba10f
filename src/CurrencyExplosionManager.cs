/*
 * Spawns UI reward effects: a floating "+amount" text and bursts of icons that fly from a UI or 3D
 * source to a UI target. Inactive template objects are cloned, set up, activated and played. Icon
 * bursts run as a coroutine that staggers the start delays, pauses between batches and records
 * each live icon in m_IconExplosionList so it can be capped or purged. Callbacks are attached as
 * end-of-animation events: one for every icon, plus an optional one on the last icon spawned.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class CurrencyExplosionManager : MonoBehaviour
{
    private static readonly int CURRENCY_EXPLOSION_SIZE = 20;
    /// <summary>
    /// Bounds of the random extra start delay added per icon, so later icons in a burst begin
    /// progressively later.
    /// </summary>
    private static readonly float ICON_EXPLOSION_STAGGERING_MIN = 0;
    private static readonly float ICON_EXPLOSION_STAGGERING_MAX = 0.05f;
    private static readonly float OVERMAX_CAPACITY_NOTIFICATION_DURATION = 3;

    /// <summary>
    /// Returns the instance stored by the most recent Awake, or null once that instance is
    /// destroyed.
    /// </summary>
    public static CurrencyExplosionManager Get()
    {
        return s_Singleton;
    }

    public void SpawnFloatingText(int amount, Sprite iconSprite, Transform worldParent)
    {
        var source = Instantiate(m_FloatingTextSource);
        source.transform.SetParent(m_FloatingTextSource.transform.parent, false);
        source.transform.localPosition = Vector3.zero;

        // The animate-from point is parented to worldParent to zero its position there, then moved
        // back under the text clone with its world position kept, so the text starts where
        // worldParent is while remaining a child of the clone.
        var animFrom = source.GetAnimateFrom();
        animFrom.SetParent(worldParent.transform, true);
        animFrom.localPosition = Vector3.zero;
        animFrom.SetParent(source.transform, true);

        source.GetComponentInChildren<Image>(true).sprite = iconSprite;
        source.GetComponentInChildren<Text>(true).AssignText(string.Format("+{0}", amount.FormatNumber()));

        source.gameObject.SetActive(true);

        source.PlayAnimation(true);
    }

    public void SpawnIconExplosion3D(Transform animateFrom3D, RectTransform animateTo, Sprite iconSprite, 
                                        int iconCount, UnityAction onSingleCompleteAction = null,
                                        UnityAction onFullCompleteAction = null)
    {
        StartCoroutine(SpawnIcons(null, animateFrom3D, animateTo, iconSprite, 
                                        iconCount, onSingleCompleteAction, onFullCompleteAction));
    }

    public void SpawnIconExplosion(RectTransform animateFrom, RectTransform animateTo, Sprite iconSprite, 
                                    int iconCount, UnityAction onSingleCompleteAction = null,
                                    UnityAction onFullCompleteAction = null)
    {
        StartCoroutine(SpawnIcons(animateFrom, null, animateTo, iconSprite, iconCount, 
                                        onSingleCompleteAction, onFullCompleteAction));
    }

    /// <summary>
    /// Exactly one of animateFrom or worldAnimateFrom is expected; if both are null, SetAnimateFrom
    /// is never called and the icon keeps whatever start the template has.
    /// </summary>
    private IEnumerator SpawnIcons(RectTransform animateFrom, Transform worldAnimateFrom, RectTransform animateTo,
                                    Sprite iconSprite, int iconCount, UnityAction onSingleCompleteAction = null,
                                    UnityAction onFullCompleteAction = null)
    {
        UIBaseAnimationHandler lastHandler = null;

        float startDelay = 0f;

        RectTransform animFrom = null;
        var handler = m_IconExplosionSource;

        // For a 3D source, one anchor object is shared by every icon in this burst; UIWorldAnchor
        // keeps it tied to the world transform while the icons fly.
        if (worldAnimateFrom != null)
        {
            animFrom = Instantiate(m_IconExplosionFromSource);
            animFrom.transform.SetParent(handler.transform.parent, false);
            animFrom.gameObject.AddComponent<UIWorldAnchor>().Anchor(worldAnimateFrom, Vector3.zero);
        }

        for (int i = 0; i < iconCount; i++)
        {
            UITranslateToAnimationHandler animationHandler = null;

            // Caps concurrent icons by calling ForceAllEvents only on the oldest tracked icon, at
            // most once per new icon, so the list can still exceed MAX_EXPLOSION_COUNT.
            if (m_IconExplosionList.Count > MAX_EXPLOSION_COUNT)
            {
                m_IconExplosionList[0].ForceAllEvents();
            }

            animationHandler = Instantiate(handler);
            m_IconExplosionList.Add(animationHandler);

            animationHandler.transform.SetParent(handler.transform.parent, false);

            animationHandler.GetComponentInChildren<Image>(true).sprite = iconSprite;

            animationHandler.SetStartDelay(startDelay);

            if (worldAnimateFrom != null)
            {
                animationHandler.SetAnimateFrom(animFrom);
            }
            else if (animateFrom != null)
            {
                animationHandler.SetAnimateFrom(animateFrom);
            }

            animationHandler.SetAnimateTo(animateTo);

            animationHandler.AddAnimationEvent(-1f, onSingleCompleteAction);
            // Untracks the icon when its animation events fire, so that PurgeIcons and the cap
            // check see only live icons.
            animationHandler.AddAnimationEvent(-1f, () => { 
                m_IconExplosionList.Remove(animationHandler);
            });

            animationHandler.gameObject.SetActive(true);

            animationHandler.PlayAnimation(true);

            lastHandler = animationHandler;

            // Delays accumulate: icon i starts after the sum of i random steps of up to 0.05, so
            // the 20th icon waits at most 0.95.
            startDelay += Random.Range(ICON_EXPLOSION_STAGGERING_MIN, ICON_EXPLOSION_STAGGERING_MAX);

            // Pauses after icons 0, 2, 4 and so on, spreading creation across frames; for example,
            // 5 icons give three waits.
            if(i % 2 == 0)
                yield return m_Wait;
        }

        // When iconCount is zero or less, no icon is spawned, so the full-complete callback and
        // the anchor's destruction are never registered.
        if (lastHandler != null)
        {
            if (onFullCompleteAction != null)
            {
                lastHandler.AddAnimationEvent(-1f, onFullCompleteAction);
            }

            if (worldAnimateFrom != null)
            {
                // The shared anchor is removed only when the last icon finishes, because earlier
                // icons may still be flying from it.
                lastHandler.AddAnimationEvent(-1f, () =>
                {
                    Destroy(animFrom.gameObject);
                });
            }
        }
    }

    public void SpawnCurrencyExplosion(RectTransform animateFrom, RectTransform target, 
                                        Sprite icon, int splosionCount, UnityAction onSingleCompleteAction = null, 
                                        UnityAction onCompleteAction = null)
    {
        SpawnCurrencyExplosionInternal(animateFrom, null, target, icon, splosionCount, onSingleCompleteAction, onCompleteAction);
    }

    /// <summary>
    /// Removes entries from the end before destroying them, so the list shrinks on every pass and
    /// the loop ends even while objects are destroyed.
    /// </summary>
    public void PurgeIcons()
    {
        if (m_IconExplosionList != null)
        {
            while (m_IconExplosionList.Count > 0)
            {
                var iconObject = m_IconExplosionList[m_IconExplosionList.Count - 1].gameObject;
                m_IconExplosionList.RemoveAt(m_IconExplosionList.Count - 1);
                Destroy(iconObject);
            }
        }
    }

    private void SpawnCurrencyExplosionInternal(RectTransform animateFrom, Transform worldAnimateFrom, RectTransform target, 
                                        Sprite icon, int splosionCount, UnityAction onSingleCompleteAction = null, 
                                        UnityAction onCompleteAction = null)
    {
        StartCoroutine(SpawnIcons(animateFrom, worldAnimateFrom, target, icon, splosionCount, onSingleCompleteAction, 
                                        onCompleteAction));
    }

    private void Awake()
    {
        s_Singleton = this;

        // The templates are hidden so they serve only as sources for Instantiate; each clone is
        // activated explicitly before it plays.
        m_IconExplosionSource.gameObject.SetActive(false);
        m_FloatingTextSource.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // The reference is cleared only if it still points at this instance, so a newer manager
        // that has already registered is left in place.
        if (s_Singleton != null && s_Singleton.GetInstanceID() == GetInstanceID())
        {
            s_Singleton = null;
        }
    }
}
