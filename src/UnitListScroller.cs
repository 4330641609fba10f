/*
 * Fills listPanel on start with 22 test rows named "unit 0" to "unit 21", made from the row
 * prefab. Clicks are only logged.
 */
using UnityEngine;

public partial class UnitListScroller : MonoBehaviour {

	void Start () {
	
		addTestItems();
	
	}

	public void buttonClicked(UnitListItem uli){
		Debug.Log("Button Clicked " + uli.name);
	}

	public void panelClicked(){
		Debug.Log( "Panel Clicked");
	}
	public void addItem(string unitName, int id){

	UnitListItem button = Instantiate(unitListItem);

		// Passing false keeps the prefab's local layout values instead of its world position.
		button.transform.SetParent(listPanel, false);
		button.name = unitName;
		button.setup(unitName, id);
	}

	public void addTestItems(){
		
		for( int i = 0; i < 22; i++){
			
			addItem("unit " + i, i);

		}
	}
}
