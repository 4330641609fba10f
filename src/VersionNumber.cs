/*
 * Shows the application version, prefixed with "v.", when a text field is set.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class VersionNumber : MonoBehaviour
{
    void Start()
    {
        if (m_VersionText != null)
        {
            m_VersionText.text = string.Concat("v.", Application.version);
        }
    }
}
