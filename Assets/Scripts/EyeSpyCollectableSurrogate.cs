using UnityEngine;

// does not inherit collectable
public class EyeSpyCollectableSurrogate : MonoBehaviour
{
	public StringID nameStringID;
}
