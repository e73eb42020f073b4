/*
 * Defines the effect sound component and its pooled controller, which after the shared AudioSource
 * setup plays once without looping at priority 128, between ambient and lowest.
 */
using UnityEngine;

public class EffectSoundObject : SoundObjectBase {}

public abstract class EffectSoundObjectCollector : SoundObjectCollectorBase<EffectSoundObject>
{
  public sealed class Controller : SoundObjectCollectorBase<EffectSoundObject>.Controller
  {
    public override void SetupNew (Transform parent)
    {
      base.SetupNew (parent);
      audioSource.loop = false;
      audioSource.priority = 128;
    }
  }
  
  public sealed class Collector : ObjectCollector<Transform>.Collector<Controller> {}
}
