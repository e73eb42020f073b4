/*
 * Holds one skull diamond's lit state; each assignment plays the fade-in or fade-out clip, even if
 * the value is unchanged.
 */
using UnityEngine;

public class SkullDiamond : MonoBehaviour
{
	public Animation activeEffect;

	private bool act;
	public bool Activated
	{
		get
		{
			return this.act;
		}
		set
		{
			this.act = value;
			if (this.act)
			{
				this.activeEffect.Play("05_04_01_DiamondFadeIn");
			}
			else
			{
				this.activeEffect.Play("05_04_01_DiamondFadeOut");
			}
		}
	}
}
