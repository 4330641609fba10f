/*
 * One row of a unit list: it holds a name and ID and forwards clicks to the UnitListScroller above
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class UnitListItem : MonoBehaviour{
	
	
	void Start(){
		// Caches the scroller during Start, so clicked depends on Start having run.
		uls = GetComponentInParent<UnitListScroller>();
	}
	public void clicked(){
		uls.buttonClicked(this);
	}

	public void setup(string unitName, int id){
		this.unitName.text = unitName;
		this.id = id;
	}

	public int getID(){
		return id;
	}

}
