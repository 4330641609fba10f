using System.Collections.Generic;
using UnityEngine;

// The icon and floating text templates, the icons in flight and the spawn pacing (the methods are
// in CurrencyExplosionManager.cs).
public partial class CurrencyExplosionManager
{
    // Past this many icons in flight, the oldest one is finished at once.
    private const int MAX_EXPLOSION_COUNT = 7;

    private static CurrencyExplosionManager s_Singleton;

    [SerializeField]
    private UI.UITranslateToAnimationHandler m_IconExplosionSource;
    [SerializeField]
    private RectTransform m_IconExplosionFromSource;
    [SerializeField]
    private UI.UITranslateToAnimationHandler m_FloatingTextSource;

    private readonly List<UI.UITranslateToAnimationHandler> m_IconExplosionList = new List<UI.UITranslateToAnimationHandler>();
    // Icons are spawned two a frame.
    private readonly WaitForEndOfFrame m_Wait = new WaitForEndOfFrame();
}
