/*
 * Setting Activated stores the flag and plays the glow fade-in clip for true or the fade-out clip
 * for false.
 */
using UnityEngine;

public class BoxCrystall : MonoBehaviour
{
	public Animation glowEffect;
	
	private bool act;
	
	public bool Activated
	{
		get {return act;}
		set {act = value; if(act)glowEffect.Play("02_05_03_GlowFadeIn"); else glowEffect.Play("02_05_03_GlowFadeOut");}
	}
}
