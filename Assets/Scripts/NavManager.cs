/// <summary>
/// Navigation hint: GlowPortals lights up every open portal of the current scene, and hovering one
/// portal dims the others.
/// </summary>
public class NavManager {
    public static NavManager Instance = null;

    public NavManager() {
        Instance = this;
    }

    public void GlowPortals() {
        GameScene scene = Interface.Instance.currentScene;
        if (scene == null) return;

        foreach (Portal_Activator portal in scene.GetComponentsInChildren<Portal_Activator>()) {
            if (portal.PortalEnabled) portal.DoEffect(Portal_Activator.EffectPhase.HoverIn);
        }
    }

    public void DimPortals(Portal_Activator source) {
        foreach (Portal_Activator portal in source.master.GetComponentsInChildren<Portal_Activator>()) {
            if (portal != source) portal.DoEffect(Portal_Activator.EffectPhase.HoverOut);
        }
    }
}
