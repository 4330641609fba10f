/*
 * Dev panel handler that reads a unit ID from an input field and logs the attempt.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class DevPanel1 : MonoBehaviour
{
#region Properties
#endregion // Properties

#region MonoBehaviour

#endregion // MonoBehaviour

#region Methods
	public void addUnitBtnPressed(){
		// Convert.ToInt32 throws on non-numeric text, so nothing is logged for such input.
		int unitID = System.Convert.ToInt32(unitIDInput.text);

		Debug.Log("attempting to add unit " + unitID);
	}
#endregion //Methods
}
