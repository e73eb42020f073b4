/*
 * Defines the looping sound component and its pooled controller, which after the shared
 * AudioSource setup loops at priority 64, ranking below ambient and overlay but above effects.
 */
using UnityEngine;

public class LoopSoundObject : SoundObjectBase {}

public abstract class LoopSoundObjectCollector : SoundObjectCollectorBase<LoopSoundObject>
{
  public sealed class Controller : SoundObjectCollectorBase<LoopSoundObject>.Controller
  {
    public override void SetupNew (Transform parent)
    {
      base.SetupNew (parent);
      audioSource.loop = true;
      audioSource.priority = 64;
    }
  }
  
  public sealed class Collector : ObjectCollector<Transform>.Collector<Controller> {}
}
