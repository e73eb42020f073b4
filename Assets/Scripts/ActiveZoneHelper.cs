using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps which visualizer a scene collider clicks through to. A bound collider is enabled and, for
/// a visualizer that is an IHoverSlave, registered for hover with InputHelper; binding another
/// collider or null to the visualizer releases the old one.
/// </summary>
public class ActiveZoneHelper {
    Dictionary<Collider, UnitVisualizer> visByCollider = new Dictionary<Collider, UnitVisualizer>();
    Dictionary<UnitVisualizer, Collider> colliderByVis = new Dictionary<UnitVisualizer, Collider>();

    public void BindCollider(Collider collider, UnitVisualizer visualizer) {
        Collider old;
        if (colliderByVis.TryGetValue(visualizer, out old)) {
            if (old == collider) return;
            colliderByVis.Remove(visualizer);
            Release(old, visualizer);
        }

        if (collider == null) return;

        colliderByVis[visualizer] = collider;
        visByCollider[collider] = visualizer;
        collider.enabled = true;
        Subscribe(collider, visualizer);
    }

    /// <summary>
    /// A collider that another visualizer still holds passes to that one.
    /// </summary>
    void Release(Collider collider, UnitVisualizer visualizer) {
        if (InputHelper.Instance != null && visualizer is IHoverSlave && InputHelper.Instance.CheckHoverSubscription(collider, visualizer as IHoverSlave)) {
            InputHelper.Instance.RemoveHoverTarget(collider);
        }

        foreach (KeyValuePair<UnitVisualizer, Collider> pair in colliderByVis) {
            if (pair.Value == collider) {
                visByCollider[collider] = pair.Key;
                Subscribe(collider, pair.Key);
                return;
            }
        }

        visByCollider.Remove(collider);
        collider.enabled = false;
    }

    void Subscribe(Collider collider, UnitVisualizer visualizer) {
        if (InputHelper.Instance != null && visualizer is IHoverSlave && !InputHelper.Instance.CheckHoverSubscription(collider)) {
            InputHelper.Instance.AddHoverTarget(visualizer as IHoverSlave, collider);
        }
    }

    public UnitVisualizer GetVisualizer(Collider collider) {
        UnitVisualizer visualizer;
        visByCollider.TryGetValue(collider, out visualizer);
        return visualizer;
    }

    /// <summary>
    /// A collider bound to any visualizer of the unit, or null.
    /// </summary>
    public Collider GetAnyCollider(LogicalUnit unit) {
        foreach (KeyValuePair<UnitVisualizer, Collider> pair in colliderByVis) {
            if (pair.Key.UnitName == unit.name) return pair.Value;
        }
        return null;
    }

    /// <summary>
    /// Plays the particle systems of the collider's object and shows those on its children.
    /// </summary>
    public void TryEnableParticle(Collider collider) {
        if (collider == null) return;
        foreach (ParticleSystem ps in collider.GetComponentsInChildren<ParticleSystem>(true)) {
            if (ps.gameObject != collider.gameObject) ps.gameObject.SetActive(true);
            ps.Play();
        }
    }

    public void TryDisableParticle(Collider collider) {
        if (collider == null) return;
        foreach (ParticleSystem ps in collider.GetComponentsInChildren<ParticleSystem>(true)) {
            ps.Clear();
            if (ps.gameObject != collider.gameObject) ps.gameObject.SetActive(false);
        }
    }
}
