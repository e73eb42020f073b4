/*
 * Blends one clip over the head at half weight on top of governor_idle, replaying both every
 * frame.
 */
using System;
using UnityEngine;

[Serializable]
public partial class temp_anim_blend : MonoBehaviour {
    public Transform head;

    public virtual void Start() {
        // Restricts the clip to the head and its descendants.
        animation["01_ghost_02_05"].AddMixingTransform(head);
        animation["01_ghost_02_05"].weight = 0.5f;
        animation["01_ghost_02_05"].layer = 10;
    }

    public virtual void Update() {
        animation.Play("governor_idle");
        animation.Play("01_ghost_02_05");
    }
}
