/*
 * A sort button that sends its m_Affinity string to whatever callback was set, and lets the caller
 * turn a glow object on or off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Button))]
public partial class SortHeroesButton : MonoBehaviour {

    public string GetAffinity()
    {
        return m_Affinity;
    }

    void Awake()
    {
        m_Button = GetComponent<Button>();
        // Clicks before SetOnClickCallback are ignored because the callback is checked for null.
        m_Button.onClick.AddListener(OnButtonClicked);
        m_GlowObject.SetActive(m_StartGlowActive);
    }

    public void SetOnClickCallback(Action<string> callback)
    {
        m_OnClickCallback = callback;
    }

    public void SetGlowActive(bool active)
    {
        m_GlowObject.SetActive(active);
    }

    void OnButtonClicked()
    {
        if (m_OnClickCallback != null)
        {
            m_OnClickCallback(m_Affinity);
        }
    }
}
