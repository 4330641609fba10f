using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

// A HUD badge that tracks an event, a goal or the brawl: what it tracks, its icon, name, banner,
// progress and bar text, and the event effect shown for the event's type with its loop.
public partial class listItem_TrackerBadge
{
    public enum BadgeType
    {
        trackQuest,
        trackEvent,
        trackBrawl
    }

    private partial class EventFX
    {
        [SerializeField]
        private GSSchedule.EventType m_EventType;
        [SerializeField]
        private GameObject m_GameObject;
        [SerializeField]
        private string m_StateName;
        [SerializeField]
        private float m_LoopTime;
    }

    public SpriteSwapper m_Img;
    public Text m_TxtName;
    public Image m_Banner;
    public Text m_BannerText;
    public GameObject m_ProgressBg;
    public Image m_ProgressBar;
    public Text m_BarText;
    [SerializeField]
    private List<EventFX> m_EventFX = new List<EventFX>();

    private BadgeType m_BadgeType;
    private ISchedulable m_Data;
    private string m_LastBarText;
    private SkeletonGraphic m_EventSkeletonGraphic;
    private float m_FxTimer;
    private float m_FxLoopTime;
    private string m_FxStateName;
}
