// Replacement of the CodeStage helpers: a MonoBehaviour with shortcut members for its own components.
using UnityEngine;

namespace CodeStage.Tools.Unity
{
	/// <summary>Component shortcuts; the stand-in's lookups are cheap, so they are read each time.</summary>
	public class MonoBehaviourAugmented : MonoBehaviour
	{
		public Transform CachedTransform
		{
			get { return transform; }
		}

		public Collider CachedCollider
		{
			get { return collider; }
		}

		public Renderer CachedRenderer
		{
			get { return renderer; }
		}

		/// <summary>The game object's own active flag.</summary>
		public bool Active
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		/// <summary>Shows or hides the object by its renderer and collider, so a hidden object cannot be hit.</summary>
		public bool Visible
		{
			set
			{
				renderer.enabled = value;
				collider.enabled = value;
			}
		}
	}
}
