/*
 * Holds whether a brooch symbol is lit; setting Activated plays glowEffect's fade-in clip when
 * true and its fade-out clip when false.
 */
using UnityEngine;

public class BroochSymbol : MonoBehaviour {
    private bool act;
    public bool Activated { 
        get { return act; }
        set {
            act = value;
            if ( act ) {
                glowEffect.Play("04_07_01_fadeIn");
            }
            else {
                glowEffect.Play("04_07_01_fadeOut");
            }
        }
    }
    public Animation glowEffect;
}
