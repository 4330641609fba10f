/*
 * Sends the Escape key, which is the Android back key, to the most recently registered button that
 * can be clicked. Each instance puts its instance ID at the front of a shared static list, and
 * only the instance at the front clicks its Button when the key is released. An instance leaves
 * the list when it is disabled or while its button is missing or not interactable. It rejoins at
 * the front once its button is interactable again.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public partial class AndroidBackButton : MonoBehaviour
{
    public static bool IsStackEmpty()
    {
        return m_Stack.Count == 0;
    }

    static AndroidBackButton() { m_Stack = new List<int>(); }

    // Frame in which the back key last clicked a button, so a single release clicks only one.
    private static int s_BackKeyHandledFrame = -1;

    void Initialize()
    {
        m_Stack.Insert(0, GetInstanceID());

        if (m_Button == null)
        {
            m_Button = GetComponent<Button>();
        }

        if (m_Button == null)
        {
            Debug.LogError(string.Format(
                "AndroidBackButton.OnEnable: No button exists on game object {0}.",
                gameObject.name), gameObject);
            // Turning the component off runs OnDisable, which removes the ID inserted just above.
            enabled = false;
        }
    }

    void OnEnable()
    {
        Initialize();
    }

    void CleanUp()
    {
        m_Stack.Remove(GetInstanceID());
    }

    void OnDisable()
    {
        if (m_Stack.Contains(GetInstanceID()))
        {
            CleanUp();
        }
    }

    void Update()
    {
        if (!m_TutorialBackButton && IntroTutorialManager.isTutorial) return;
        if (!m_OnPopup && Singleton<LoadingManager>.Instance.IsLoading()) return;

        if (m_Button == null || !m_Button.interactable)
        {
            if (m_Stack.Contains(GetInstanceID()))
            {
                CleanUp();
            }
            return;
        }

        if (!m_Stack.Contains(GetInstanceID()))
        {
            Initialize();
        }

        // The stored frame keeps one key release from clicking a second button later in the same
        // frame, for example after the first click removed the front entry.
        if (Input.GetKeyUp(KeyCode.Escape) && m_Stack[0] == GetInstanceID() && s_BackKeyHandledFrame != Time.frameCount)
        {
            s_BackKeyHandledFrame = Time.frameCount;
            m_Button.onClick.Invoke();
        }
    }
}
