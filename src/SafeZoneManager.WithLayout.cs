using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Reflection;

[ExecuteInEditMode()] // allows the layout to be solved within the editor
[RequireComponent(typeof(UnityEngine.UI.HorizontalLayoutGroup))]
public partial class SafeZoneLayout : MonoBehaviour
{
	public void Awake()
	{
		ChangeLayout();
	}

	public void ChangeLayout()
	{
		if (m_Layout != null && SafeZoneManager.Instance != null)
		{
			SafeZoneManager.SafeZone zone = SafeZoneManager.Instance.GetSafeZone(this);

			m_Layout.childAlignment = TextAnchor.MiddleCenter;
			m_Layout.padding.top = zone.top;
			m_Layout.padding.bottom = zone.bottom;
			m_Layout.padding.right = zone.right;
			m_Layout.padding.left = zone.left;
		}
	}

	public void OnDestroy()
	{
		if (SafeZoneManager.Instance)
		{
			SafeZoneManager.Instance.RemoveLayout(this);
		}
	}

	static public void ForceRebuildLayout(GameObject obj)
	{
		SafeZoneLayout szl = obj.GetComponentInChildren<SafeZoneLayout>();

		if (szl == null)
			szl = obj.GetComponentInParent<SafeZoneLayout>();

		if (szl != null)
			LayoutRebuilder.ForceRebuildLayoutImmediate(szl.transform as RectTransform);
	}
}


public partial class SafeZoneManager : MonoBehaviour
{
	[Serializable]
	public class SafeZone
	{
		public int top;
		public int bottom;
		public int right;
		public int left;
	}

	// static instance variable
	private static SafeZoneManager _instance = null;

	// add a property to access the instance variable -> use the instance, not create, when accessing _instance
	public static SafeZoneManager Instance
	{
		get
		{
			// if no instance found yet, find (and maybe assign) to a property
			if (null == _instance)
			{
				_instance = (SafeZoneManager)FindObjectOfType(typeof(SafeZoneManager));
			}

			return _instance;
		}
	}

	public void Awake()
	{
		DontDestroyOnLoad(this.gameObject);
		m_Orientation = Screen.orientation;
	}

	public void Update()
	{
		if (Screen.orientation != m_Orientation)
		{   // The orientation has changed so recalculate the safe zone.
			m_Orientation = Screen.orientation;

			for (int i = 0; i < m_Layouts.Count; i++)
				m_Layouts[i].ChangeLayout();
		}
	}

	public SafeZone CalculateSafeZone()
	{
		float ratio = 0f;

#if UNITY_EDITOR
		Vector2 gameViewSize = GetMainGameViewSize();
		ratio = gameViewSize.x / gameViewSize.y;
#else
		ratio = (float)Screen.width / (float)Screen.height;
#endif
		if (m_Zone != null && m_Ratio == ratio)
			return m_Zone;

		m_Ratio = ratio;
		m_Zone = null;
		int ratioInt = (int)(ratio * 100);

		SafeZone zone = new SafeZone();
		if (m_Ratios.Contains(ratioInt))
		{
			ScreenSizes size = (ScreenSizes)m_Ratios.IndexOf(ratioInt);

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
		SafeZone newSafeZone = CalculateSafeZone();

		if (!m_Layouts.Contains(zoneLayout))
			m_Layouts.Add(zoneLayout);

		if (m_Orientation == ScreenOrientation.LandscapeRight)
		{   // We need to swap the right and left values.
			SafeZone swappedZone = new SafeZone();
			swappedZone.top = newSafeZone.top;
			swappedZone.bottom = newSafeZone.bottom;
			swappedZone.left = newSafeZone.right;
			swappedZone.right = newSafeZone.left;
			newSafeZone = swappedZone;
		}

		return newSafeZone;
	}

	public SafeZone GetSafeZoneFromCalculation()
	{
		return CalculateSafeZone();
	}

	public void RemoveLayout(SafeZoneLayout zoneLayout)
	{
		if (m_Layouts.Contains(zoneLayout))
			m_Layouts.Remove(zoneLayout);
	}

	public static Vector2 GetMainGameViewSize()
	{
		System.Type T = System.Type.GetType("UnityEditor.GameView,UnityEditor");
		MethodInfo GetSizeOfMainGameView = T.GetMethod("GetSizeOfMainGameView", BindingFlags.NonPublic | BindingFlags.Static);

		object result = GetSizeOfMainGameView.Invoke(null, null);

		return (Vector2)result;
	}


}
