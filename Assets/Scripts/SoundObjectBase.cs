/*
 * Sound component that fades its AudioSource volume through SimpleTweener. Every fade uses one
 * tween uid made in Awake and the TweenContext set by the owner. volume holds the requested level:
 * SetVolume applies it only while unmuted, Mute fades to zero and Unmute fades back to it.
 * SmoothStart restarts playback with a new clip fading in, SmoothStop fades out and then stops and
 * clears the clip, and disabling the component stops the sound and ends any running tween.
 */
using UnityEngine;

public abstract class SoundObjectBase : MonoBehaviour
{
    private float volume;
    private bool mute = false;
    
    private uint tweenUid;
    
    public object TweenContext {private get; set;}
    
    public void SetVolume (float _volume)
    {
        // The level is stored even while muted, so a later Unmute fades to the latest value.
        volume = _volume;
        if(mute)
        {
          return;
        }
        
        audio.volume = volume;
    }
    
    protected virtual void Awake()
    {
      tweenUid = HelperFuncs.GenUID();
    }
    
    private void TweenCompleteStop(uint uid)
    {
        audio.Stop();
        audio.clip = null;
    }
    
    private bool TweenVolumeSet(uint uid, float curValue)
    {
        audio.volume = curValue;
        if(audio.isPlaying)
          return false;
        return true;
    }
    
    public void Mute()
    {
        mute = true;
        SimpleTweener.Instance.Tween(tweenUid, audio.volume, 0.0f, GameConfig.Instance.audioMuteTime, true, false, null, TweenVolumeSet, false, false, TweenContext);
    }
    
    public void Unmute()
    {
        mute = false;
        SimpleTweener.Instance.Tween(tweenUid, audio.volume, volume, GameConfig.Instance.audioMuteTime, true, false, null, TweenVolumeSet, false, false, TweenContext);
    }
    
    public void SmoothStop()
    {
        SimpleTweener.Instance.Tween(tweenUid, audio.volume, 0.0f, SceneActivator.Instance.FadeOutTime, true, false, TweenCompleteStop, TweenVolumeSet, false, false, TweenContext);
        // Marking the sound muted keeps SetVolume from raising the volume during the fade-out.
        mute = true;
    }
    
    public void SmoothStart(AudioClip clip, float _volume)
    {
        audio.Stop();
        audio.clip = clip;
        audio.time = 0.0f;
        mute = false;
        volume = _volume;
        // The fade starts from 0 rather than the current volume, so a new clip always fades in
        // from silence.
        SimpleTweener.Instance.Tween(tweenUid, 0.0f, volume, SceneActivator.Instance.FadeOutTime, true, false, null, TweenVolumeSet, false, false, TweenContext);
        audio.Play();
    }
    
    public void OnDisable()
    {
        audio.Stop();
        audio.clip = null;
        mute = false;
        // Instance is checked for null before a running tween on this uid is ended.
        if(SimpleTweener.Instance != null && SimpleTweener.Instance.CheckTweenStatus(tweenUid, TweenContext))
        {
          SimpleTweener.Instance.Terminate(tweenUid, false, TweenContext);
        }
    }
}
