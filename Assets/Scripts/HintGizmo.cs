/*
 * A component that stores a unit name, hidden from the Inspector.
 */
using UnityEngine;

public class HintGizmo : MonoBehaviour 
{
	#region Constants
	const int RADIUS_PX = 8;
	#endregion

	#region Public fields

	[HideInInspector]
	public string unitName;
	#endregion
}
