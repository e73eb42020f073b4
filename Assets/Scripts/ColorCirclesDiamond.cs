/*
 * Serializable record tying a diamond's transform to its color and owning circle.
 */
using UnityEngine;
using System;

[Serializable]
public class ColorCirclesDiamond
{
    public Transform transform;
    public ColorCircle parentCircle;
    public ColorCirclesGameColor color;
}
