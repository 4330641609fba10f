using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;

public class SafeZoneManager : MonoBehaviour
{
    private static SafeZoneManager _instance;

    [System.Serializable]
    public class SafeZone
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }

    private enum ScreenSizes
    {
        HD,
        SamsungS8,
        IPhoneX,
    }

    public static SafeZoneManager Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = (SafeZoneManager)UnityEngine.Object.FindObjectOfType(typeof(SafeZoneManager));
            }
            return _instance;
        }
    }

    SafeZone m_Zone = null;
    float m_Ratio = 0f;
    List<int> m_Ratios = new List<int>() { 177, 205, 216 };

    [SerializeField]
    [Core.EnumList(typeof(ScreenSizes))]
    List<SafeZone> m_SafeZones = new List<SafeZone>();

    List<SafeZoneLayout> m_Layouts = new List<SafeZoneLayout>();

    ScreenOrientation m_Orientation = ScreenOrientation.LandscapeLeft;

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
        m_Orientation = Screen.orientation;
    }

    public void Update()
    {
        if (Screen.orientation != m_Orientation)
        {
            m_Orientation = Screen.orientation;

            for (int i = 0; i < m_Layouts.Count; i++)
            {
                m_Layouts[i].ChangeLayout();
            }
        }
    }

    /// <summary>
    /// Calculates the safe zone based on the screen size.
    /// This is done every time we call it because of a bug that does not match the ui panel size
    /// with the device screen size on first awake.
    /// </summary>
    public SafeZone CalculateSafeZone()
    {
        float ratio = 0;

#if UNITY_EDITOR
        Vector2 res = GetMainGameViewSize();
        ratio = res.x / res.y;

#else
        ratio = (float)Screen.width / Screen.height;

#endif

        if (m_Zone != null && m_Ratio == ratio)
        {
            return m_Zone;
        }

        m_Ratio = ratio;
        m_Zone = null;
        int trunkatedRatio = (int)(ratio * 100);
        SafeZone zone = new SafeZone();

        if (m_Ratios.Contains(trunkatedRatio))
        {
            ScreenSizes size = (ScreenSizes)m_Ratios.IndexOf(trunkatedRatio);

            if (m_SafeZones.Count > (int)size)
            {
                zone = m_SafeZones[(int)size];
                m_Zone = zone;
            }
        }

        return zone;
    }

    public SafeZone GetSafeZone(SafeZoneLayout zoneLayout)
    {
        SafeZone zone = CalculateSafeZone();

        // Adds the zone if it's not already there
        if (!m_Layouts.Contains(zoneLayout))
        {
            m_Layouts.Add(zoneLayout);
        }

        if (m_Orientation == ScreenOrientation.LandscapeRight)
        {
            zone = new SafeZone { left = zone.right, right = zone.left, top = zone.top, bottom = zone.bottom };
        }

        return zone;
    }

    public SafeZone GetSafeZoneFromCalculation()
    {
        return CalculateSafeZone();
    }

    public void RemoveLayout(SafeZoneLayout zoneLayout)
    {
        if (m_Layouts.Contains(zoneLayout))
        {
            m_Layouts.Remove(zoneLayout);
        }
    }

    public static Vector2 GetMainGameViewSize()
    {
        Type T = Type.GetType("UnityEditor.GameView,UnityEditor");
        MethodInfo GetSizeOfMainGameView = T.GetMethod("GetSizeOfMainGameView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        System.Object Res = GetSizeOfMainGameView.Invoke(null, null);
        return (Vector2)Res;
    }
}
