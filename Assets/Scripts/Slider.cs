/*
 * A slider holding an integer from 0 to 100. RecalcValue maps a local offset in [-0.3, 0.3] to
 * Value, and setting Value moves the pin to the matching local X.
 */
using UnityEngine;
using CodeStage.Tools.Extensions;

public class Slider : MonoBehaviour 
{
    public Transform pin;
    public TextMesh caption;

	#region Public fields


	#endregion
	
	#region Private fields

	private int value;

    #endregion

    internal void RecalcValue(float p)
    {
        float height = 0.6f;

        if (p > height / 2.0f)
            p = height / 2.0f;

        if (p < -height / 2.0f)
            p = -height / 2.0f;

        // Offsets outside the range are clamped first. For example, p = 0 gives 0.3/0.6*100 = 50,
        // and p ≥ 0.3 gives 100.
        Value = (int)((p + height / 2.0f) / height * 100);
    }

    #region Properties
    public int Value
	{ set
		{
			this.value = value;
			pin.SetLocalPositionX(0.6f * value/100.0f - 0.3f);
		}
		get
		{
			return value;
		}
	}
	#endregion
}
