using UnityEngine;

/// <summary>
/// Pool whose objects each carry one component, the controller's link.
/// </summary>
public abstract class ComponentCollector<COMP, PARENT> : ObjectCollector<PARENT> where COMP : Component
{
    public abstract new class Controller : ObjectCollector<PARENT>.Controller
    {
        public COMP link;

        public override void SetupNew(PARENT parent)
        {
            base.SetupNew(parent);
            link = gameObject.AddComponent<COMP>();
        }
    }
}
