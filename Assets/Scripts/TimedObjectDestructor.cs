/*
 * Schedules destruction of its GameObject timeOut seconds after Awake, one second by default.
 */
using System;
using UnityEngine;

[Serializable]
public partial class TimedObjectDestructor : MonoBehaviour {
    public float timeOut;
    public bool detachChildren;

    public TimedObjectDestructor() => timeOut = 1f;

    public virtual void Awake() => Invoke("DestroyNow", timeOut);

    public virtual void DestroyNow() {
        // Detaching first lets child objects outlive the parent.
        if (detachChildren) transform.DetachChildren();
        UnityEngine.Object.DestroyObject(gameObject);
    }
}
