using UnityEngine;
using Holoville.HOTween;

public class DraggableItemRotation : MonoBehaviour
{
	/// <summary>
	/// This is an Euler angle in degrees, applied as a local rotation.
	/// </summary>
	public Vector3 rotateTo = Vector3.zero;
	private Quaternion originalRotation;
	private TweenParms tweenParams;
	
	/** \fn private void Awake()
	 * \brief awake function
	 * \return void
	 */
	private void Awake()
	{
		// The rotation is captured once in Awake, and ReverseRotation always returns to it.
		originalRotation = transform.localRotation;
		tweenParams = new TweenParms();
		tweenParams.AutoKill(true);
		// These params are shared, so both forward and reverse tweens use EaseInQuad and last 0.3
		// seconds.
		tweenParams.Ease(EaseType.EaseInQuad);
	}
	
	/** \fn public void StartRotation(bool instant = false)
	 * \brief starts rotation to the assigned rotator location
	 * \param instant true if no tween is desired
	 * \return void
	 */
	public void StartRotation(bool instant = false)
	{
		if(false == instant)
		{	
			HOTween.To(transform,
					0.3f,
					tweenParams.NewProp("localRotation", new Holoville.HOTween.Plugins.PlugQuaternion(Quaternion.Euler(rotateTo)) )
					);
		}
		else
		{	
			transform.localRotation = Quaternion.Euler(rotateTo);
		}
		
	}
	
	/** \fn public void ReverseRotation()
	 * \brief reverses the rotation using a tween and the original rotation
	 * \return void
	 */
	public void ReverseRotation()
	{
		// This always tweens and has no instant path.
		HOTween.To(transform,
					0.3f,
					tweenParams.NewProp("localRotation", new Holoville.HOTween.Plugins.PlugQuaternion(originalRotation) )
					);
	}
	
}
