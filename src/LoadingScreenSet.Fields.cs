using System;
using UnityEngine;

// The fields of LoadingScreenSet: the screens it cycles through, where it starts, and its timer.
public partial class LoadingScreenSet
{
    // The screen to start on; negative picks one at random.
    [SerializeField]
    private int m_StartIndex = -1;

    [SerializeField]
    private LoadingScreenSet.LoadingScreen[] m_ScreenSet = new LoadingScreenSet.LoadingScreen[0];

    private int m_Index;

    // When the next screen is due (realtimeSinceStartup); zero or less for never.
    private float m_SwitchTime;

    public partial class LoadingScreen
    {
        // The Resources path of the screen's prefab.
        public string m_PrefabPath;

        // Seconds the screen stays; zero or less to stay until replaced.
        public float m_Duration;

        // Whether the screen may be shown again once seen.
        public bool m_AllowRepeat;

        [NonSerialized]
        public bool m_Seen;
    }
}
