/*
 * A component with an empty OnGUI handler and no other behaviour.
 */
using UnityEngine;

public class OnGuiDummy : MonoBehaviour 
{
	#region Non native
	#endregion
	
	#region Native
	public void OnGUI()
	{
	}
	#endregion
	
	#region Non Public methods
	#endregion
}
