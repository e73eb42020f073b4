/*
 * Abstract component whose subclasses implement Set and expose a UnitVisualizer.
 */
using UnityEngine;

public abstract class InitialStateHandler:
    MonoBehaviour
{
    public abstract void Set();
    public abstract UnitVisualizer Vis { get; }
}
