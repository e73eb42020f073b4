/*
 * Holds a single public ColorationColor value on a MonoBehaviourAugmented component.
 */
using CodeStage.Tools.Unity;
using UnityEngine;

public class ColorationCrystal : MonoBehaviourAugmented
{
    public ColorationColor color;
}
