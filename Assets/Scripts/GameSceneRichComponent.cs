/*
 * Base for clickable scene components. Each one has an optional collider that it subscribes to
 * InputHelper hover events when enabled, and unsubscribes when disabled, but only while its
 * GameScene is running. Subclasses override the click and hover handlers, which do nothing by
 * default.
 */
using UnityEngine;

public abstract class GameSceneRichComponent: GameSceneBaseComponent, IHoverSlave {
    #region IHoverSlave implementation

    public virtual HLMNodeBase[] GetHoverLockNodes () {
        // By default, hovering is blocked by the scene lock, plus the interface lock when an
        // Interface exists.
        if (Interface.Instance != null) return new HLMNodeBase[] { master.gameSceneLock, Interface.Instance.interfaceLock };  // by default.
        else return new HLMNodeBase[] { master.gameSceneLock };
    }
    #endregion
    public abstract Collider activeZoneCollider {
        get;
    }

    protected virtual void OnEnable() {
        // Reading Master first fills the master field used just below.
        if (Master == null || !Master.isRunning) {
            return;
        }

        if (master == null || master.activeZoneHelper == null) {
            return;
        }

        // Subscribes only if the collider is not already subscribed, and then enables it so it can
        // receive hovers.
        if (activeZoneCollider != null && InputHelper.Instance != null && !InputHelper.Instance.CheckHoverSubscription(activeZoneCollider)) {
            InputHelper.Instance.AddHoverTarget(this, activeZoneCollider);
            activeZoneCollider.enabled = true;
        }
    }

    protected virtual void OnDisable() {
        if (Master == null || !Master.isRunning) {
            return;
        }

        if (master == null || master.activeZoneHelper == null) {
            return;
        }

        // Unsubscribes only when the collider is subscribed to this component, and then disables
        // the collider.
        if (activeZoneCollider != null && InputHelper.Instance != null && InputHelper.Instance.CheckHoverSubscription(activeZoneCollider, this)) {
            InputHelper.Instance.RemoveHoverTarget(activeZoneCollider);
            activeZoneCollider.enabled = false;
        }
    }

    public virtual void OnClick() {

    }

    public virtual bool OnHoverIn(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase) {
        return false;
    }

    public virtual void OnHoverOut(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase) {

    }
};
