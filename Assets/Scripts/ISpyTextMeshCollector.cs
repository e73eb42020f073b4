/// <summary>
/// Pool of the find list's text lines, copies of a prefab with a TextMesh.
/// </summary>
public abstract class ISpyTextMeshCollector : PrefabComponentCollector<UnityEngine.TextMesh>
{
    public sealed new class Controller : PrefabComponentCollector<UnityEngine.TextMesh>.Controller
    {
        public ISpyString iSpyString;

        public override void SetupNew(PrefabCollectorConfig config)
        {
            base.SetupNew(config);
            iSpyString = new ISpyString(link);
        }
    }

    public sealed new class Collector : ObjectCollector<PrefabCollectorConfig>.Collector<Controller> { }
}
