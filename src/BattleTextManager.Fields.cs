/*
 * BattleTextData ties a text type to colors, a font scale and m_AnimationIndex, which points into
 * m_AnimationData. Both arrays also have string-keyed dictionaries for lookup. Each BattleText
 * keeps its own timers and wiggle values, while queued texts wait in short-term or long-term
 * BattleTextQueue lists. Texts that are showing are held in m_ActiveText.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The numbers and words that pop up over characters in battle: the look of each text type and its
// animation (set on the prefab), the sample text copied for each one, and the queues that stagger
// texts that share a queue.
public partial class BattleTextManager
{
    public partial class AnimationData
    {
        public float m_Duration;
        public float m_VerticalOffset;
        public AnimationCurve m_PositionCurve;
        public AnimationCurve m_ScaleCurve;
        public AnimationCurve m_AlphaCurve;
        public AnimationCurve m_WiggleCurve;
        public float m_WigglePeriod;
    }

    public partial class BattleTextData
    {
        public string m_TextType;
        /// <summary>
        /// An index into m_AnimationData, so several text types can share one animation.
        /// </summary>
        public int m_AnimationIndex;
        public Color m_TextColor;
        public Color m_GradientTopColor;
        public Color m_GradientBottomColor;
        public Color m_OutlineColor;
        public float m_FontScale;
    }

    private partial class BattleText
    {
        private BattleTextData m_BattleTextData;
        private AnimationData m_AnimationData;
        private RectTransform m_RectTransform;
        private Text m_Text;
        private SpriteSwapper m_Icon;
        private bool m_JumpQueue;
        private bool m_ScreenSpaceScrolling;
        private Vector3 m_OriginPosition;
        private Vector3 m_ScreenOffset;
        private float m_Timer;
        private float m_WiggleTimer;
        private float m_CurrentWiggle;
        private float m_PreviousWiggle;
    }

    private partial class BattleTextQueue
    {
        public List<BattleText> m_QueuedText;
        public BattleText m_LastActivatedText;
        private int m_QueueId;
    }

    public GameObject m_SampleObject;
    public AnimationData[] m_AnimationData = new AnimationData[0];
    public BattleTextData[] m_BattleTextData = new BattleTextData[0];
    public float m_BattleTextStaggering;
    public float m_BattleTextYOffsetIncrements;

    /// <summary>
    /// Both dictionaries start empty, so a lookup finds nothing until entries are added.
    /// </summary>
    private Dictionary<string, BattleTextData> m_BattleTextDataDictionary = new Dictionary<string, BattleTextData>();
    private Dictionary<string, AnimationData> m_AnimationDataDictionary = new Dictionary<string, AnimationData>();
    private List<BattleTextQueue> m_ShortTermQueues = new List<BattleTextQueue>();
    private List<BattleTextQueue> m_LongTermQueues = new List<BattleTextQueue>();
    private List<BattleText> m_ActiveText = new List<BattleText>();
}
