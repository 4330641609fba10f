using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragCorrector : MonoBehaviour {
	[HideInInspector]
	public int basePPI = 300; //ppi of normal ipad mini
	
	[HideInInspector]
	public int baseTH = 16; //standard threshold per ipad mini
	
	[HideInInspector]
	public int dragTH;


	// Use this for initialization
	void Start () {
		// Integer math truncates: at 300 dpi the threshold is 16, at 450 dpi 24, and below about
		// 19 dpi it drops to 0. Screen.dpi is 0 when unknown, which also gives 0.
		dragTH = baseTH*(int)Screen.dpi/basePPI; 
		EventSystem eventSystem = GetComponent<EventSystem>();
		// The event system is optional on this object; without one the computed value is only
		// stored.
		if (eventSystem)
		{
			eventSystem.pixelDragThreshold = dragTH;
		}
	}
}
