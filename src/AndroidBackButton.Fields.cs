using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The back buttons that are open, newest first, this one's button, and whether it also works in the
// tutorial and over the loading screen.
public partial class AndroidBackButton
{
    private static List<int> m_Stack;

    [SerializeField]
    private bool m_TutorialBackButton;
    [SerializeField]
    private bool m_OnPopup;

    private Button m_Button;
}
