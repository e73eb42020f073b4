/*
 * Keeps copies of a prefab that carries COMP. The Controller instantiates a new copy, puts it
 * under the config's parent and stores its COMP in link. A reused copy goes through the base
 * ReEnable and is then reparented. Collector is the pool built on this Controller.
 */
using UnityEngine;

/// <summary>
/// Pool of active copies of a prefab that carries COMP, put under the config's parent.
/// </summary>
public abstract class PrefabComponentCollector<COMP> : ComponentCollector<COMP, PrefabCollectorConfig> where COMP : Component
{
    public new class Controller : ComponentCollector<COMP, PrefabCollectorConfig>.Controller
    {
        public override void SetupNew(PrefabCollectorConfig config)
        {
            gameObject = (GameObject)Object.Instantiate(config.prefab);
            gameObject.transform.parent = config.parent;
            gameObject.SetActive(true);
            link = gameObject.GetComponent<COMP>();
        }

        public override void ReEnable(PrefabCollectorConfig config)
        {
            base.ReEnable(config);
            // Each reuse takes the parent from its own config, so a copy can move to a different
            // parent than the one it was created under.
            gameObject.transform.parent = config.parent;
        }
    }

    public sealed class Collector : ObjectCollector<PrefabCollectorConfig>.Collector<Controller> { }
}
