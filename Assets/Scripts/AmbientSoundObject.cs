/*
 * Defines the ambient sound component and its pooled controller, which after the shared
 * AudioSource setup makes the source loop at priority 0, the highest Unity priority.
 */
using UnityEngine;

public class AmbientSoundObject : SoundObjectBase {}

public abstract class AmbientSoundObjectCollector : SoundObjectCollectorBase<AmbientSoundObject>
{
  public sealed class Controller : SoundObjectCollectorBase<AmbientSoundObject>.Controller
  {
    public override void SetupNew (Transform parent)
    {
      base.SetupNew (parent);
      audioSource.loop = true;
      audioSource.priority = 0;
    }
  }
  
  public sealed class Collector : ObjectCollector<Transform>.Collector<Controller> {}
}
