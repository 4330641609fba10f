/*
 * Scales the event system's drag threshold with screen density. With the defaults, a 420 dpi
 * screen gives 6*420/210 = 12 pixels.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragCorrector : MonoBehaviour {

	public int dragTH;
	public int baseTH = 6;
	public int basePPI = 210;
	// Use this for initialization
	void Start () {
		dragTH = (baseTH * (int)Screen.dpi) / basePPI;
		EventSystem eventSys = GetComponent<EventSystem>();
		if (eventSys)
			eventSys.pixelDragThreshold = dragTH;
	}
}
