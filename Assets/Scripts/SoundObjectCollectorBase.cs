/*
 * Pool controller base for sound objects. SetupNew names a new pooled object after the sound
 * component type, parents it and adds an AudioSource with effects bypassed, no play on awake and
 * normal pitch. Subtypes then set looping and priority.
 */
using UnityEngine;

public abstract class SoundObjectCollectorBase<SO_COMPONENT> :
  ComponentCollector<SO_COMPONENT, Transform> where SO_COMPONENT : SoundObjectBase
{
  public abstract class Controller : ComponentCollector<SO_COMPONENT, Transform>.Controller
  {
    public AudioSource audioSource;

    public override void SetupNew (Transform parent)
    {
      // The base setup receives null and the parent is assigned afterwards, the same order
      // ReEnable uses.
      base.SetupNew (null);
      gameObject.name = typeof(SO_COMPONENT).Name;
      gameObject.transform.parent = parent;
      audioSource = gameObject.AddComponent<AudioSource> ();
      audioSource.mute = false;
      audioSource.bypassEffects = true;
      audioSource.bypassListenerEffects = true;
      audioSource.bypassReverbZones = true;
      audioSource.playOnAwake = false;
      audioSource.pitch = 1.0f;
    }
    
    public override void ReEnable (Transform parent)
    {
      base.ReEnable(null);
      gameObject.transform.parent = parent;
    }
    
    public override void Delete()
    {
      base.Delete();
      audioSource = null;
    }
  }
}
