/*
 * Wires a UI Button so each click passes the serialized m_Affinity string to a callback supplied
 * by the caller, and toggles a glow object whose starting state comes from m_StartGlowActive.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class SortHeroesButton : MonoBehaviour
{
    [SerializeField]
    GameObject m_GlowObject;

    [SerializeField]
    bool m_StartGlowActive;

    [SerializeField]
    string m_Affinity = string.Empty;

    Button m_Button;

    System.Action<string> m_OnClickCallback;

    public string GetAffinity()
    {
        return m_Affinity;
    }

    private void Awake()
    {
        m_Button = GetComponent<Button>();
        m_Button.onClick.AddListener(OnButtonClicked);
        m_GlowObject.SetActive(m_StartGlowActive);
    }

    public void SetOnClickCallback(System.Action<string> callback)
    {
        m_OnClickCallback = callback;
    }

    public void SetGlowActive(bool active)
    {
        m_GlowObject.SetActive(active);
    }

    private void OnButtonClicked()
    {
        // Clicks that arrive before SetOnClickCallback has run are ignored.
        if (m_OnClickCallback != null)
            m_OnClickCallback(m_Affinity);
    }
}
