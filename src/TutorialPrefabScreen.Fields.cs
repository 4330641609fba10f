using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Where the tutorial's prefab is shown, its caption and background, and the captions still to come.
public partial class TutorialPrefabScreen
{
    public RectTransform m_PrefabParent;
    public Text m_Text;
    public GameObject m_TextBackground;

    private List<string> m_TextList;
    private int m_TextIndex;
}
