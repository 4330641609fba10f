/*
 * Shows guild chat as a two-slot ticker. The first slot holds the visible message, and the second
 * takes the next one, sliding up from below while the first slides up and fades out. Update runs
 * on shared flags: a user with no guild gets a fixed localized message, and a guild user's first
 * message fills slot one. After that, a new message is requested into slot two each time the
 * refresh interval passes. ScrollMessage animates the swap, and ResetScroll copies slot two into
 * slot one and snaps both slots back to rest.
 */
using Core.UI;
using UnityEngine;
using UnityEngine.UI;

public partial class ChatTicker : MonoBehaviour
{
    private void Start()
    {
        // Empty names let the first-message check in Update fill slot one.
        m_ChatObject1.m_Name.text = string.Empty;
        m_ChatObject2.m_Name.text = string.Empty;
    }
    private void OnEnable()
    {
        // Slot one exits one container height up while slot two enters from one height below, so
        // both move the same distance.
        m_MainChatObjEnd = new Vector2(0f, m_Container.rect.height);
        m_SecondChatObjStart = new Vector2(0f, m_Container.rect.height * -1f);
        m_UpdateBenchmark = GSProperties.ByIdAsInt("chat refresh time");
        ResetScroll(false);
    }

    void Update()
    {
        if (BlitzHelper.currentUser == null)
        {
            return;
        }
        // This runs the frame after a message is assigned, so the ellipsis is judged from widths
        // laid out for that text. It shows when the text is at least as wide as its container.
        if (m_FrameDeffered)
        {
            m_ChatObject2.m_Elipse.SetActive(m_ChatObject2.m_MessageContainer.rect.width <= m_ChatObject2.m_Message.rectTransform.rect.width);
            m_ChatObject1.m_Elipse.SetActive(m_ChatObject1.m_MessageContainer.rect.width <= m_ChatObject1.m_Message.rectTransform.rect.width);
            m_FrameDeffered = false;
        }
        // A change in guild membership or a chat refresh clears slot one and restarts the ticker,
        // so the blocks below choose the no-guild or first-message path again.
        if (m_GuildState != (BlitzHelper.currentUser.guild != null) || GuildManager.Instance.ChatRefreshed())
        {
            if (m_Started)
            {
                m_ScrollChat = true;
                m_ChatObject1.m_Name.text = string.Empty;
                m_ChatObject1.m_Rank.text = string.Empty;
                m_ChatObject1.m_Message.text = string.Empty;
                m_ChatObject1.m_Elipse.SetActive(false);
            }
            m_Started = false;
        }
        if (!m_Started && BlitzHelper.currentUser.guild == null)
        {
            m_ChatObject1.m_Name.text = LocUtil.Localize("TXT_Ticker_Sender");
            m_ChatObject1.m_Rank.gameObject.SetActive(false);
            int questKey = GSProperties.ByIdAsInt("joinGuildQuestKey");
            m_ChatObject1.m_Message.text = BlitzHelper.currentUser.HasKey(questKey) ?
                LocUtil.Localize("TXT_Ticker_Guildless") :
                LocUtil.Localize("TXT_Ticker_Guildless_Achievment");
            m_ChatObject1.m_Elipse.gameObject.SetActive(false);
            m_Started = true;
            m_GuildState = false;
            return;
        }
        // This fills slot one only while it is empty, and the fetch's return value decides whether
        // scrolling continues.
        if (!m_Started && GuildManager.Instance.GotMessages && !m_WaitForMessage && string.IsNullOrEmpty(m_ChatObject1.m_Name.text))
        {
            ChangeScrollState(GuildManager.Instance.GetNextTickerMessage(
                m_ChatObject1.m_Name, m_ChatObject1.m_Rank, m_ChatObject1.m_Message, false), true);
            m_FrameDeffered = true;
            m_Started = true;
            m_GuildState = true;
        }
        if (m_ScrollChat && BlitzHelper.currentUser.guild != null)
        {
            m_GuildState = true;
            m_UpdateTimer += Time.deltaTime;
            // With a refresh time of 5, a request goes out after just over 5 seconds. The wait
            // flag blocks further requests until ResetScroll clears it at the end of the
            // transition.
            if (m_UpdateTimer > m_UpdateBenchmark && !m_WaitForMessage)
            {
                ChangeScrollState(GuildManager.Instance.GetNextTickerMessage(
                    m_ChatObject2.m_Name, m_ChatObject2.m_Rank, m_ChatObject2.m_Message, false), true);
                m_FrameDeffered = true;
                m_WaitForMessage = true;
                m_FinishedScrolling = false;
            }
        }
        if (!m_FinishedScrolling)
        {
            ScrollMessage();
        }
    }

    /// <summary>
    /// Positions are reset only when the state really changes and the caller allows it. Both calls
    /// in Update pass skipReset, so there only the flag changes.
    /// </summary>
    void ChangeScrollState(bool state, bool skipReset = false)
    {
        if (state != m_ScrollChat && !skipReset)
        {
            ResetScroll();
        }
        m_ScrollChat = state;
    }

    void ScrollMessage()
    {
        m_TransitionTimer += Time.deltaTime;
        // Progress is elapsed time divided by speed, so speed is the transition length in seconds.
        // For example, speed 0.5 with 0.25 seconds elapsed gives 0.5, putting slot one halfway up
        // at half alpha.
        float percentDone = m_TransitionTimer / speed;

        m_ChatObject1.m_Object.anchoredPosition = Vector2.Lerp(Vector2.zero, m_MainChatObjEnd, percentDone);
        m_ChatObject2.m_Object.anchoredPosition = Vector2.Lerp(m_SecondChatObjStart, Vector2.zero, percentDone);
        m_ChatObject1.m_Fader.alpha = 1f - percentDone;
        m_ChatObject2.m_Fader.alpha = percentDone;
        if (percentDone >= 1f)
        {
            ResetScroll();
        }
    }

    /// <summary>
    /// OnEnable passes false so that enabling does not overwrite slot one with slot two. Otherwise
    /// slot two's text becomes the visible message, and the timers and wait flag are cleared so the
    /// next request can go out.
    /// </summary>
    void ResetScroll(bool copyText = true)
    {
        m_FinishedScrolling = true;
        if (copyText)
        {
            m_ChatObject1.m_Name.text = m_ChatObject2.m_Name.text;
            m_ChatObject1.m_Rank.text = m_ChatObject2.m_Rank.text;
            m_ChatObject1.m_Rank.gameObject.SetActive(m_ChatObject2.m_Rank.gameObject.activeSelf);
            m_ChatObject1.m_Message.text = m_ChatObject2.m_Message.text;
            m_ChatObject1.m_Elipse.SetActive(m_ChatObject2.m_Elipse.activeSelf);
            m_Started = true;
        }
        m_UpdateTimer = 0f;
        m_TransitionTimer = 0f;
        m_ChatObject1.m_Object.anchoredPosition = Vector2.zero;
        m_ChatObject2.m_Object.anchoredPosition = m_SecondChatObjStart;
        m_ChatObject1.m_Fader.alpha = 1f;
        m_ChatObject2.m_Fader.alpha = 1f;
        m_WaitForMessage = false;
    }
}
