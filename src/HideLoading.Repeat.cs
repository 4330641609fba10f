using UnityEngine;
using System.Collections.Generic;

public class HideLoading : MonoBehaviour {

	//Static set of the instance IDs of all the HideLoading objects currently active ( Sitting in the scene that is )
	static HashSet<int> s_ActiveInstances = new HashSet<int>();


	/// <returns>True if all loading panels should be hidden</returns>
	public static bool LoadingHidden()
	{
		// True when at least one HideLoading is enabled; an empty set means loading panels may
		// show.
		return s_ActiveInstances.Count > 0;
	}


	void OnEnable()
	{
		// Instance IDs are unique per object, so enabling twice does not double-count.
		s_ActiveInstances.Add(GetInstanceID());
	}


	void OnDisable()
	{
		s_ActiveInstances.Remove(GetInstanceID());
	}
}
