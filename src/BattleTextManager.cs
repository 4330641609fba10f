/*
 * Spawns floating battle text by cloning a sample object, styled per text type by a BattleTextData
 * and animated by the AnimationData that Awake pairs with it in two dictionaries. The static entry
 * points act through one static instance and return quietly when it is null. A text can start at
 * once, go into a short-term queue keyed by ID that Update releases one at a time after a stagger
 * interval, or wait in a long-term queue until that ID is triggered or started. Each frame, Update
 * advances active texts by unscaled time, driving position, scale, alpha and wiggle from curves,
 * and destroys a text once its timer passes its duration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class BattleTextManager : MonoBehaviour
{
    [System.Serializable]
    public partial class AnimationData
    {
        /// <summary>
        /// Default animation: it lasts one second and rises one unit along a linear curve. Scale
        /// stays at 1. Alpha fades in over the first 10% of the life and out over the last 10%. The
        /// wiggle curve is flat at zero, so there is no rotation.
        /// </summary>
        public AnimationData()
        {
            m_Duration = 1.0f;
            m_VerticalOffset = 1.0f;
            m_PositionCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
            m_ScaleCurve = new AnimationCurve(new Keyframe(0.0f, 1.0f), new Keyframe(1.0f, 1.0f));
            m_AlphaCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(0.1f, 1.0f), new Keyframe(0.9f, 1.0f), new Keyframe(1.0f, 0.0f));
            m_WiggleCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 0.0f));
        }
    }

    // Storage of all text properties.
    [System.Serializable]
    public partial class BattleTextData
    {
        /// <summary>
        /// Defaults describe a type keyed "default": white text, a black outline, a white-to-black
        /// gradient and unscaled font size.
        /// </summary>
        public BattleTextData()
        {
            m_TextType = "default";
            m_TextColor = Color.white;
            m_GradientTopColor = Color.white;
            m_GradientBottomColor = Color.black;
            m_OutlineColor = Color.black;
            m_FontScale = 1.0f;
        }
    }

    // Active text players.
    private partial class BattleText
    {
        /// <summary>
        /// Clones the sample under the sample's own parent; passing false keeps the clone's local
        /// layout. queueID is used here only in the object's name. The font size is scaled and
        /// truncated, for example 24 * 1.25 = 30. The icon object is shown only when an icon name
        /// is passed.
        /// </summary>
        public BattleText(GameObject sample, BattleTextData textData, AnimationData animationData, string text, string icon, float iconScale, int queueID, bool jumpQueue)
        {
            m_OriginPosition = Vector3.zero;
            m_ScreenOffset = Vector3.zero;
            // An infinite wiggle timer is greater than any period, so the first frame that wiggles
            // picks a new target at once.
            m_WiggleTimer = float.PositiveInfinity;

            GameObject battleTextObj = GameObject.Instantiate(sample);

            battleTextObj.name = text + " " + queueID;
            battleTextObj.transform.SetParent(sample.transform.parent, false);
            m_RectTransform = battleTextObj.GetComponent<RectTransform>();

            m_Text = battleTextObj.GetComponentInChildren<Text>();
            m_Icon = battleTextObj.GetComponentInChildren<SpriteSwapper>();
            m_BattleTextData = textData;
            m_AnimationData = animationData;
            m_Text.fontSize = (int)(m_Text.fontSize * m_BattleTextData.m_FontScale);
            m_Text.text = text;
            m_JumpQueue = jumpQueue;
            if (icon != null)
            {
                m_Icon.gameObject.SetActive(true);
                m_Icon.SetSprite(icon);
                m_Icon.transform.localScale = Vector3.one * iconScale;
            }
            else
            {
                m_Icon.gameObject.SetActive(false);
            }
        }

        public bool JumpQueue()
        {
            return m_JumpQueue;
        }

        /// <summary>
        /// originPosition is a 0..1 fraction of the screen. Subtracting 0.5 centres it on zero, and
        /// multiplying by the canvas size converts it to canvas units. For example, (0.5, 0.75) on
        /// a 1920x1080 canvas at scale factor 1 gives (0, 270).
        /// </summary>
        public void SetupScreenScrolling(Vector2 originPosition)
        {
            m_ScreenSpaceScrolling = true;
            Canvas parentCanvas = m_RectTransform.GetComponentInParent<Canvas>();
            // Dividing pixelRect by scaleFactor gives the canvas size in its own layout units
            // rather than pixels.
            Vector2 canvasSize = parentCanvas.pixelRect.size / parentCanvas.scaleFactor;
            m_OriginPosition = Core.Util.Vector2Mul(originPosition - Vector2.one * 0.5f, canvasSize);
        }

        /// <summary>
        /// The world origin is stored, not projected, so Update can reproject it every frame and
        /// keep the text attached to that world point. The y offset is how callers stack several
        /// texts.
        /// </summary>
        public void SetupWorldScrolling(Vector3 originPosition, float xOffset, float yOffset)
        {
            m_ScreenSpaceScrolling = false;
            m_OriginPosition = originPosition;
            m_ScreenOffset = new Vector3(xOffset, yOffset, 0.0f);
        }

        /// <summary>
        /// Running Update(0) right after activation puts the text at its starting position, scale
        /// and alpha before it is first drawn.
        /// </summary>
        public void StartText()
        {
            m_RectTransform.gameObject.SetActive(true);
            m_RectTransform.SetAsLastSibling();
            m_Text.color = m_BattleTextData.m_TextColor;
            m_Text.GetComponentInChildren<Outline>().effectColor = m_BattleTextData.m_OutlineColor;
            Update(0.0f);
        }

        public void CleanUp()
        {
            GameObject.Destroy(m_RectTransform.gameObject);
        }

        private void OnDestroy()
        {
            BattleTextManager.s_Singleton = null;
        }

        public void Update(float deltaTime)
        {
            // The null check relies on Unity's overloaded null, which is true once CleanUp has
            // destroyed the object.
            if (IsDone() || m_RectTransform == null)
            {
                return;
            }
            m_Timer += deltaTime;
            // Normalised progress: a timer of 0.5 with a duration of 2 gives 0.25. The curves are
            // all evaluated at this value.
            float dtPercent = Mathf.Clamp01(m_Timer / m_AnimationData.m_Duration);

            if (m_ScreenSpaceScrolling)
            {
                // The rise is measured from a fixed origin each frame, so it never accumulates.
                // The position curve maps progress to the fraction of m_VerticalOffset reached.
                m_RectTransform.anchoredPosition = Vector3.Lerp(
                    m_OriginPosition,
                    m_OriginPosition + Vector3.up * m_AnimationData.m_VerticalOffset,
                    m_AnimationData.m_PositionCurve.Evaluate(dtPercent)
                );
            }
            else
            {
                Canvas parentCanvas = Core.Util.GetComponentInHighestParent<Canvas>(m_RectTransform);

                Vector3 positionOnCanvas = Core.Util.ProjectOntoCanvas(m_OriginPosition, parentCanvas) + m_ScreenOffset;

                // Resetting the position to the freshly projected point every frame gives the Lerp
                // below a new base. Because of that, the upward motion does not build up from
                // frame to frame.
                m_RectTransform.position = positionOnCanvas;

                m_RectTransform.anchoredPosition = Vector2.Lerp(
                    m_RectTransform.anchoredPosition,
                    m_RectTransform.anchoredPosition + Vector2.up * m_AnimationData.m_VerticalOffset + (Vector2)m_ScreenOffset,
                    m_AnimationData.m_PositionCurve.Evaluate(dtPercent)
                );
            }

            // All three channels read from the same progress value, so scale, fade and motion stay
            // in step.
            m_RectTransform.localScale = Vector3.one * m_AnimationData.m_ScaleCurve.Evaluate(dtPercent);
            float alpha = m_AnimationData.m_AlphaCurve.Evaluate(dtPercent);
            m_Icon.myImg.color = Core.Util.NewColor(m_Icon.myImg.color, alpha);
            // Alpha is applied to the base text colour rather than the current one, so repeated
            // frames do not compound the fade.
            m_Text.color = Core.Util.NewColor(m_BattleTextData.m_TextColor, alpha);

            // Wiggle strength is clamped to 0..1. At or below EPSILON the rotation snaps back to
            // identity.
            float normalizedWiggle = Mathf.Clamp01(m_AnimationData.m_WiggleCurve.Evaluate(dtPercent));
            if (normalizedWiggle > Core.Util.EPSILON)
            {
                float wigglePeriod = Mathf.Max(Core.Util.EPSILON, m_AnimationData.m_WigglePeriod);
                // The period scales with strength and has a floor of EPSILON so the division below
                // cannot be by zero. For example, a period of 0.2 at strength 0.5 gives 0.1
                // seconds per swing.
                wigglePeriod = Mathf.Max(Core.Util.EPSILON, m_AnimationData.m_WigglePeriod * normalizedWiggle);
                // When a swing finishes, the old target becomes the start. The new target is
                // strength * 180 degrees, with the sign opposite to the previous target.
                // Mathf.Sign(0) is 1, so the first swing goes negative: at strength 0.5 the
                // targets run -90, +90, -90 and so on.
                if (m_WiggleTimer > wigglePeriod)
                {
                    m_WiggleTimer = 0.0f;
                    m_PreviousWiggle = m_CurrentWiggle;
                    m_CurrentWiggle = Random.Range(normalizedWiggle * 45.0f, normalizedWiggle * 180.0f);
                    m_CurrentWiggle = normalizedWiggle * 180.0f;
                    m_CurrentWiggle *= -Mathf.Sign(m_PreviousWiggle);
                }
                m_WiggleTimer += deltaTime;
                // Rotation eases from the previous target to the current one across one period,
                // about the Z axis, so it tilts within the canvas plane.
                float currentWiggle = Mathf.Lerp(m_PreviousWiggle, m_CurrentWiggle, Mathf.Clamp01(m_WiggleTimer / wigglePeriod));
                m_RectTransform.localRotation = Quaternion.Euler(Vector3.forward * currentWiggle);
            }
            else
            {
                m_RectTransform.localRotation = Quaternion.identity;
            }
        }

        public float GetTimer()
        {
            return m_Timer;
        }

        /// <summary>
        /// The comparison is strict, so a text whose timer equals its duration is not yet done.
        /// </summary>
        public bool IsDone()
        {
            return m_Timer > m_AnimationData.m_Duration;
        }
    }

    // A group of text that is meant to share queue characteristics.
    private partial class BattleTextQueue
    {
        // Setup.
        public BattleTextQueue(int id)
        {
            m_QueuedText = new List<BattleText>();
            m_QueueId = id;
        }

        // Get.
        public int GetId()
        {
            return m_QueueId;
        }
    }

    /// <summary>
    /// Returns a new list of the keys, so callers cannot change the dictionary. With no manager
    /// instance it returns an empty list.
    /// </summary>
    public static List<string> GetTextTypes()
    {
        if (s_Singleton == null)
        {
            return new List<string>();
        }
        return new List<string>(s_Singleton.m_BattleTextDataDictionary.Keys);
    }

    // Start battle text with its own queue.
    public static void StartWorldText(Vector3 position, string textType, string text, int queueID, int offsetIncrementCount)
    {
        StartWorldText(position, textType, text, null, queueID, offsetIncrementCount);
    }

    // Start battle text with its own queue and icon.
    public static void StartWorldText(Vector3 position, string textType, string text, string icon, int queueID, int offsetIncrementCount)
    {
        if (s_Singleton == null)
        {
            return;
        }

        BattleText battleText = s_Singleton.InstantiateBattleText(textType, text, icon, 1.0f, queueID, false);
        if (battleText == null)
        {
            return;
        }
        // Negative counts become 0. The offset is increment * count, so an increment of 20 with a
        // count of 3 lifts the text 60 units.
        offsetIncrementCount = Mathf.Max(offsetIncrementCount, 0);
        battleText.SetupWorldScrolling(position, 0, s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
        // Passing through the short-term queue staggers this text against others with the same ID.
        // Any text waiting in the long-term queue for that ID is released after it.
        s_Singleton.StartBattleText(battleText, queueID);
    }

    // Start battle text. No queue!
    public static void StartWorldText(Vector3 position, string textType, string text, string icon, int offsetIncrementCount)
    {
        if (s_Singleton == null)
        {
            return;
        }

        // No queue is used here; the 0 only ends up in the object's name.
        BattleText battleText = s_Singleton.InstantiateBattleText(textType, text, icon, 1.0f, 0, false);
        if (battleText == null)
        {
            return;
        }
        offsetIncrementCount = Mathf.Max(offsetIncrementCount, 0);
        battleText.SetupWorldScrolling(position, 0, s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
        s_Singleton.StartBattleText(battleText);
    }

    public static void InsertQueueWorldText(Vector3 position, string textType, string text, int queueID, int offsetIncrementCount)
    {
        // jumpQueue true puts the text at the front of the long-term queue, ahead of text already
        // waiting there.
        QueueWorldText(position, textType, text, null, queueID, true, offsetIncrementCount);
    }

    public static void InsertQueueWorldText(Vector3 position, string textType, string text, string icon, int queueID, int offsetIncrementCount)
    {
        QueueWorldText(position, textType, text, icon, queueID, true, offsetIncrementCount);
    }

    public static void QueueWorldText(Vector3 position, string textType, string text, int queueID, int offsetIncrementCount)
    {
        QueueWorldText(position, textType, text, null, queueID, false, offsetIncrementCount);
    }

    public static void QueueWorldText(Vector3 position, string textType, string text, string icon, int queueID, int offsetIncrementCount)
    {
        QueueWorldText(position, textType, text, icon, queueID, false, offsetIncrementCount);
    }

    public static void StartScreenText(Vector2 position, string textType, string text, int queueID)
    {
        if (s_Singleton == null)
        {
            return;
        }

        BattleText battleText = s_Singleton.InstantiateBattleText(textType, text, null, 1.0f, queueID, false);
        if (battleText == null)
        {
            return;
        }
        battleText.SetupScreenScrolling(position);
        s_Singleton.StartBattleText(battleText, queueID);
        // The overlay sound is played only when screen text is started at once, not when it is
        // queued.
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_text_overlay", false);
    }

    public static void QueueScreenText(Vector2 position, string textType, string text, int queueID)
    {
        if (s_Singleton == null)
        {
            return;
        }

        BattleText battleText = s_Singleton.InstantiateBattleText(textType, text, null, 1.0f, queueID, false);
        if (battleText == null)
        {
            return;
        }
        battleText.SetupScreenScrolling(position);
        s_Singleton.QueueBattleText(battleText, queueID);
    }

    /// <summary>
    /// Moves everything waiting under this ID into the short-term queue, where Update releases it
    /// with the usual staggering.
    /// </summary>
    public static void TriggerQueue(int queueID)
    {
        if (s_Singleton == null)
        {
            return;
        }

        s_Singleton.StartQueuedBattleText(queueID);
    }

    public static bool IsTextQueued(int queueID)
    {
        if (s_Singleton == null)
        {
            return false;
        }
        // Only short-term queues are checked, so text parked but not yet triggered is not
        // reported. A queue that exists but is empty does not count as queued.
        int queueIndex = s_Singleton.FindQueueIndex(queueID, s_Singleton.m_ShortTermQueues);
        return queueIndex >= 0 && s_Singleton.m_ShortTermQueues[queueIndex].m_QueuedText.Count > 0;
    }

    // Clears all current text. Ignores queue.
    public static void ClearAllText()
    {
        if (s_Singleton == null)
        {
            return;
        }
        // Only short-term queues and active text are cleared. Long-term queues are left as they
        // are, so waiting text can still be triggered later.
        s_Singleton.m_ShortTermQueues.Clear();
        foreach (BattleText text in s_Singleton.m_ActiveText)
        {
            text.CleanUp();
        }
        s_Singleton.m_ActiveText.Clear();
    }

    private static void QueueWorldText(Vector3 position, string textType, string text, string icon, int queueID, bool jumpQueue, int offsetIncrementCount)
    {
        if (s_Singleton == null)
        {
            return;
        }

        BattleText battleText = s_Singleton.InstantiateBattleText(textType, text, icon, 1.0f, queueID, jumpQueue);
        if (battleText == null)
        {
            return;
        }
        offsetIncrementCount = Mathf.Max(offsetIncrementCount, 0);
        battleText.SetupWorldScrolling(position, 0, s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
        s_Singleton.QueueBattleText(battleText, queueID);
    }

    // Starts the battle text right away.
    private void StartBattleText(BattleText battleText)
    {
        battleText.StartText();
        s_Singleton.m_ActiveText.Add(battleText);
    }

    // Starts the battle text with a fine tuned stagger schedule.
    private void StartBattleText(BattleText battleText, int queueID)
    {
        // The text joins the end of its short-term queue. StartQueuedBattleText then appends any
        // long-term text with the same ID behind it.
        int queueIndex = FindQueueIndex(queueID, m_ShortTermQueues);
        // Create the queue if it doesn't exist.
        if (queueIndex < 0)
        {
            queueIndex = m_ShortTermQueues.Count;
            m_ShortTermQueues.Add(new BattleTextQueue(queueID));
        }
        m_ShortTermQueues[queueIndex].m_QueuedText.Add(battleText);
        StartQueuedBattleText(queueID, queueIndex);
    }

    // Queues the battle text far away.
    private void QueueBattleText(BattleText battleText, int queueID)
    {
        int queueIndex = FindQueueIndex(queueID, m_LongTermQueues);
        // Create the queue if it doesn't exist.
        if (queueIndex < 0)
        {
            queueIndex = m_LongTermQueues.Count;
            m_LongTermQueues.Add(new BattleTextQueue(queueID));
        }
        // Jumping texts inserted one after another end up in reverse order, since each new one
        // goes to index 0.
        if (battleText.JumpQueue())
        {
            m_LongTermQueues[queueIndex].m_QueuedText.Insert(0, battleText);
        }
        else
        {
            m_LongTermQueues[queueIndex].m_QueuedText.Add(battleText);
        }
    }

    // Sets up the startup schedule for the queued battle text.
    private void StartQueuedBattleText(int queueID)
    {
        StartQueuedBattleText(queueID, FindQueueIndex(queueID, m_ShortTermQueues));
    }

    // Sets up the startup schedule for the queued battle text.
    private void StartQueuedBattleText(int queueID, int shortTermQueueIndex)
    {
        // Create the queue if it doesn't exist.
        if (shortTermQueueIndex < 0)
        {
            shortTermQueueIndex = m_ShortTermQueues.Count;
            m_ShortTermQueues.Add(new BattleTextQueue(queueID));
        }

        int longTermQueueIndex = FindQueueIndex(queueID, m_LongTermQueues);
        // Create the queue if it doesn't exist.
        if (longTermQueueIndex < 0)
        {
            longTermQueueIndex = m_LongTermQueues.Count;
            m_LongTermQueues.Add(new BattleTextQueue(queueID));
        }
        foreach (BattleText battleText in m_LongTermQueues[longTermQueueIndex].m_QueuedText)
        {
            m_ShortTermQueues[shortTermQueueIndex].m_QueuedText.Add(battleText);
        }
        m_LongTermQueues[longTermQueueIndex].m_QueuedText.Clear();
    }

    // Return a copy of the text prefab with the type.
    private BattleText InstantiateBattleText(string textType, string text, string icon, float iconScale, int queueID, bool jumpQueue)
    {
        // A type needs entries in both dictionaries. If either is missing, an error is logged and
        // null is returned, and every caller then returns without showing anything.
        if (!m_BattleTextDataDictionary.ContainsKey(textType) || !m_AnimationDataDictionary.ContainsKey(textType))
        {
            Debug.LogError(this.GetType().Name + ".InstantiateBattleText: Text type " + textType + " does not exist.");
            return null;
        }
        return new BattleText(m_SampleObject, m_BattleTextDataDictionary[textType], m_AnimationDataDictionary[textType], text, icon, iconScale, queueID, jumpQueue);
    }

    // Returns the queue value with the id. -1 means it doesn't exist.
    private int FindQueueIndex(int queueID, List<BattleTextQueue> queues)
    {
        // Linear search that returns the first queue with a matching ID, or -1 if there is none.
        for (int queueIndex = 0; queueIndex < queues.Count; queueIndex++)
        {
            if (queueID == queues[queueIndex].GetId())
            {
                return queueIndex;
            }
        }
        return -1;
    }

    private void Awake()
    {
        // Only the first instance to wake becomes the singleton. Every instance still fills its
        // own dictionaries. Dictionary.Add throws on a duplicate text type, and an
        // m_AnimationIndex outside m_AnimationData throws as well.
        if (s_Singleton == null)
        {
            s_Singleton = this;
        }
        foreach (var data in m_BattleTextData)
        {
            m_BattleTextDataDictionary.Add(data.m_TextType, data);
            m_AnimationDataDictionary.Add(data.m_TextType, m_AnimationData[data.m_AnimationIndex]);
        }
    }

    private void OnDestroy()
    {
        m_BattleTextDataDictionary.Clear();
        m_AnimationDataDictionary.Clear();
        Destroy(m_SampleObject);
        m_SampleObject = null;
    }

    // Handle running battle texts.
    private void Update()
    {
        // Each short-term queue releases at most one text per frame. It does so when none has been
        // released yet, when the last one has run longer than m_BattleTextStaggering, or when that
        // one is done. With a stagger of 0.25, three texts queued together start at about 0, 0.25
        // and 0.5 seconds.
        foreach (BattleTextQueue queue in m_ShortTermQueues)
        {
            // No queue!
            if (queue.m_QueuedText.Count <= 0)
            {
                continue;
            }

            // Check the time since the last one activated.
            bool startQueuedText = queue.m_LastActivatedText == null || queue.m_LastActivatedText.GetTimer() > m_BattleTextStaggering || queue.m_LastActivatedText.IsDone();
            if (startQueuedText)
            {
                // Activate, insert to the end of the pile, and remove from queue.
                queue.m_LastActivatedText = queue.m_QueuedText[0];
                queue.m_LastActivatedText.StartText();
                m_ActiveText.Add(queue.m_LastActivatedText);
                queue.m_QueuedText.RemoveAt(0);
            }
        }

        // Clear out texts that are done.
        for (int c = 0; c < m_ActiveText.Count; c++)
        {
            // Stepping c back after RemoveAt keeps the next element from being skipped. A text
            // that passes its duration during its Update is removed on the following frame.
            if (m_ActiveText[c].IsDone())
            {
                m_ActiveText[c].CleanUp();
                m_ActiveText.RemoveAt(c);
                c--;
            }
            else
            {
                // Unscaled delta time keeps text animating while Time.timeScale is 0.
                m_ActiveText[c].Update(Time.unscaledDeltaTime);
            }
        }
    }

    /// <summary>
    /// Set by the first instance to wake. Every static entry point returns early while it is null.
    /// </summary>
    private static BattleTextManager s_Singleton;
}
