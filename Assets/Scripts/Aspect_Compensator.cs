/*
 * Stretches one axis of this object's local scale by the ratio of the camera's aspect to the
 * configured screen aspect, and only when its scene is activated offscreen and is not a closeup.
 * Deactivation under the same condition puts the original scale back. For example, a 16:9 camera
 * (about 1.778) against a 4:3 design aspect (about 1.333) gives a multiplier of about 1.333, so an
 * X scale of 1 becomes about 1.333.
 */
using UnityEngine;
using System.Xml.Serialization;

public class Aspect_Compensator : GameSceneBaseComponent, ISceneActivationEventsReceiver
{
	//config props
	public enum Axis{ X, Y, Z }
	public Axis axis;

	//service
	private Vector3 origScale;

	//==============================================================================
	void Awake()
	{
		// Captured once, so each activation scales from the original value instead of compounding
		// the last result.
		origScale = transform.localScale;
		Master.AddActivationEventsReceiver(this);
	}

	//==============================================================================
	public void OnSceneActivated(bool isOffscreen)
	{
		if(isOffscreen && !Master.isCloseup)
		{
			var aspMul = Master.cam.aspect/ScreenConfig.screenAspect;
			var curScale = origScale;

			switch (axis)
			{
				case Axis.X :
					curScale.x *= aspMul;
					break;

				case Axis.Y :
					curScale.y *= aspMul;
					break;

				// Covers Axis.Z, the only value not matched above.
				default:
					curScale.z *= aspMul;
					break;
			}

			transform.localScale = curScale;
		}
	}

	public void OnSceneDeactivated(bool isOffscreen)
	{
		if(isOffscreen && !Master.isCloseup)
		{
			transform.localScale = origScale;
		}
	}
}
