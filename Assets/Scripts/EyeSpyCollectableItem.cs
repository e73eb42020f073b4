/*
 * Marks a scene object as a collectable with a StringID name and a state; CompareTo orders items
 * by the enum value of that state, so sorting puts lower states first.
 */
using UnityEngine;

[AddComponentMenu ("EyeSpy/Collectable Item")]
public class EyeSpyCollectableItem : MonoBehaviour, System.IComparable<EyeSpyCollectableItem>
{
	public StringID nameStringID;
	public Interface.ISpyObjectState state = Interface.ISpyObjectState.Reachable;
	#region IComparable[EyeSpyCollectableItem]
	
	public int CompareTo (EyeSpyCollectableItem value)
	{
		if (state < value.state)
		{
			return -1;
		}
		else if (state > value.state)
		{
			return 1;
		}
		else if (state == value.state)
		{
			return 0;
		}
		
		return 1;
	}
	
	#endregion
}
