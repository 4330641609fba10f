/*
 * Draws editor gizmos for starting spots found by path under this object. Group children "g<n>"
 * hold player spots "p", enemies "e", enemy support "es" and a centre "c". getWaypoints turns one
 * player spot's children into a route that ends at the spot.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MapStartingPositions : MonoBehaviour
{
	void OnDrawGizmos()
	{
		// Groups and positions 0 to 9 are probed by path; absent ones are skipped.
		for(int groupNum = 0; groupNum < 10; ++groupNum)
		{
			Transform group;
			
			for(int position = 0; position < 10; ++position)
			{
				Transform player = transform.Find("g" + groupNum + "/p" + position);
				if(player != null)
				{
					drawPositionGizmo(player,Color.yellow);
				}
				
				Transform enemy = transform.Find("g" + groupNum + "/e" + position);
				if(enemy != null)
				{
					drawPositionGizmo(enemy,Color.red);
				}
				
				Transform enemy_support = transform.Find("g" + groupNum + "/es" + position);
				if(enemy_support != null)
				{
					drawPositionGizmo(enemy_support,Color.red,"cube");
				}
				
				// Links each player spot to the same spot in the following group.
				Transform nextGroup = transform.Find("g" + (groupNum+1) + "/p" + position);
				if(player != null && nextGroup != null)
				{
					Gizmos.color = Color.yellow;
					Gizmos.DrawLine(player.transform.position,nextGroup.transform.position);
				}
			}
			
			group = transform.Find("g" + groupNum + "/c");
			drawPositionGizmo(group,Color.blue);
		}
	}
	
	private void drawPositionGizmo(Transform t, Color c, string shape = "sphere")
	{
		if(t == null) { return; }
		
		Gizmos.color = c;
		
		if(shape.Equals("sphere")) { Gizmos.DrawSphere(t.position,1.0f); }
		else if(shape.Equals("cube")) { Gizmos.DrawCube(t.position,Vector3.one); }
	}
	
	/// <summary>
	/// Child positions come first, in hierarchy order, and the spot's own position is appended last
	/// as the destination.
	/// </summary>
	public Vector3[] getWaypoints(int groupNum, int spot)
	{
		List<Vector3> waypoints = new List<Vector3>();
		
		Transform waypointRoot = transform.Find("g" + groupNum + "/p" + spot);
		
		// foreach loop: add start position
		foreach(Transform t in waypointRoot)
		{
			waypoints.Add(t.position);
		}
		
		// add end position
		waypoints.Add(waypointRoot.position);
		
		return waypoints.ToArray();		
	}
}
