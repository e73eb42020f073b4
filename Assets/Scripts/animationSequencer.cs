/*
 * Adds three clips to this object's Animation, while Update makes localCharacter's separate
 * Animation queue idle then walk whenever nothing is playing.
 */
using System;
using UnityEngine;

[Serializable]
public partial class animationSequencer : MonoBehaviour {
    public AnimationClip idle;
    public AnimationClip walk;
    public AnimationClip globalWalk;
    public Transform localCharacter;

    public virtual void Start() {
        // Clips are keyed by name for later lookups.
        animation.AddClip(idle, idle.name);
        animation.AddClip(walk, walk.name);
        animation.AddClip(globalWalk, globalWalk.name);
    }

    public virtual void Update() {
        // Queued again once both have played, so idle and walk keep alternating.
        if (localCharacter.animation.isPlaying) return;
        localCharacter.animation.CrossFadeQueued(idle.name);
        localCharacter.animation.CrossFadeQueued(walk.name);
    }

    public virtual System.Collections.IEnumerator Main() {
        // When run as a coroutine, this delays globalWalk by one idle clip.
        yield return new WaitForSeconds(idle.length);
        animation.Play(globalWalk.name);
    }
}
