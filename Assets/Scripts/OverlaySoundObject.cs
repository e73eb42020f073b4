/*
 * Defines the overlay sound component and its pooled controller, which after the shared
 * AudioSource setup plays once without looping at priority 0, the highest Unity priority.
 */
using UnityEngine;

public class OverlaySoundObject : SoundObjectBase {}

public abstract class OverlaySoundObjectCollector : SoundObjectCollectorBase<OverlaySoundObject>
{
  public sealed class Controller : SoundObjectCollectorBase<OverlaySoundObject>.Controller
  {
    public override void SetupNew (Transform parent)
    {
      base.SetupNew (parent);
      audioSource.loop = false;
      audioSource.priority = 0;
    }
  }

  public sealed class Collector : ObjectCollector<Transform>.Collector<Controller> {}
}
