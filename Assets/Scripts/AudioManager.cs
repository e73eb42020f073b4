/*
 * Plays game audio through four pooled channels: one-shot effects, a single current ambient track,
 * a single current overlay track and any number of looping sounds. Each channel's volume is scaled
 * by configured levels and runtime coefficients. DoCache loads sound items into a global table and
 * a local table, both indexed by the two parts of a SoundID. Play looks an item up, picks a
 * channel from the item's type (or, for the zero ID, from the channel the issuer last used) and
 * asks the item for its clip, which arrives in PlayEffect, PlayEnv, PlayLoop or PlayOv. Each
 * channel takes controllers from its pool into an active list, and Update returns any controller
 * whose source has stopped playing, while volume changes, TurnOff/TurnOn and the dialog tween all
 * end in ApplyVolume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using DataStatus = DataItem.DataStatus;

public class AudioManager : DynamicManager<AudioManager>
{
    /// <summary>
    /// Jagged tables of sound items indexed as [id0][id1]; GetSound consults localCache before
    /// globalCache, and DoCache replaces either table as a whole.
    /// </summary>
    private SoundItem[][] localCache;
    private SoundItem[][] globalCache;

    /// <summary>
    /// Runtime multipliers, all starting at 1; ApplyVolume multiplies each configured channel
    /// volume by the sfx or music coefficient and by volumeFadeCoeff, and only the ambient channel
    /// also takes dialogFadeCoeff.
    /// </summary>
    private float sfxVolCoeff = 1.0f;
    private float musicVolCoeff = 1.0f;
    private float volumeFadeCoeff = 1.0f;
    private float dialogFadeCoeff = 1.0f;

    /// <summary>
    /// Ids handed to SimpleTweener so that a new tween with the same id addresses the same value;
    /// tweenContext is passed to every sound and destroyed in OnDisable.
    /// </summary>
    private uint focusTweenUid;
    private uint dialogTweenUid;
    private object tweenContext;
    
    /// <summary>
    /// One pool per channel: GetObject hands out a controller for this transform, and
    /// CleanupUnusedSounds hands it back with Flush.
    /// </summary>
    private EffectSoundObjectCollector.Collector effectsStack;
    private AmbientSoundObjectCollector.Collector ambientStack;
    private OverlaySoundObjectCollector.Collector ovStack;
    private LoopSoundObjectCollector.Collector loopStack;

    /// <summary>
    /// Every controller taken from a pool stays listed until Update finds its source not playing,
    /// even after it was stopped or replaced, so StopEnv and StopLoop still reach stopped sounds
    /// that are still playing.
    /// </summary>
    private LinkedList<EffectSoundObjectCollector.Controller> activeEffects;
    private LinkedList<AmbientSoundObjectCollector.Controller> activeAmbient;
    private LinkedList<OverlaySoundObjectCollector.Controller> activeOv;
    private LinkedList<LoopSoundObjectCollector.Controller> activeLoops;
    
    /// <summary>
    /// Loops started for a non-null target, at most one per target; looseLoop is the single loop
    /// started with a null target.
    /// </summary>
    private Dictionary<object, LoopSoundObjectCollector.Controller> bindedLoops;
    private LoopSoundObjectCollector.Controller looseLoop;
    
    private AmbientSoundObjectCollector.Controller currentAmbient;
    private OverlaySoundObjectCollector.Controller currentOv;
    
    /// <summary>
    /// Issuers of the last ambient and overlay requests, used by Play to send the zero SoundID to
    /// the channel the same issuer used before.
    /// </summary>
    private object lastAmbientIssuer;
    private object lastOvIssuer;

    /// <summary>
    /// Set by Play before an overlay clip is requested and cleared when PlayOv receives it, so
    /// OvIsPlaying is true while the clip is still pending.
    /// </summary>
    private bool ovRequested;
    /// <summary>
    /// Overlay playback time saved by TurnOff and restored by TurnOn.
    /// </summary>
    private float ovPos;

    /// <summary>
    /// While true, CleanupUnusedSounds returns nothing to the pools, so sources that report not
    /// playing keep their clip.
    /// </summary>
    private bool ausioIsPaused;

    /// <summary>
    /// Setup runs only when the base Awake succeeds; it adds an AudioListener if there is none and
    /// creates every pool and list, which the other methods then use without null checks.
    /// </summary>
    protected override bool Awake()
    {
        if (!base.Awake()) return false;

        if (GetComponent<AudioListener>() == null)
            gameObject.AddComponent<AudioListener>();
        
        focusTweenUid = HelperFuncs.GenUID();
        dialogTweenUid = HelperFuncs.GenUID();

        effectsStack = new EffectSoundObjectCollector.Collector();
        activeEffects = new LinkedList<EffectSoundObjectCollector.Controller>();

        ambientStack = new AmbientSoundObjectCollector.Collector();
        activeAmbient = new LinkedList<AmbientSoundObjectCollector.Controller>();

        ovStack = new OverlaySoundObjectCollector.Collector();
        activeOv = new LinkedList<OverlaySoundObjectCollector.Controller>();

        loopStack = new LoopSoundObjectCollector.Collector();
        activeLoops = new LinkedList<LoopSoundObjectCollector.Controller>();
        bindedLoops = new Dictionary<object, LoopSoundObjectCollector.Controller>();

        return true;
    }

    void Start()
    {
        // Sounds started before Start runs get a null TweenContext, since the field is only set
        // here.
        tweenContext = SimpleTweener.Instance.CreateContext();
    }

    protected override bool OnDisable()
    {
        if (!base.OnDisable()) return false;

        // The tweener may already be gone during teardown, so the context is destroyed only if it
        // still exists.
        if (SimpleTweener.Instance != null)
            SimpleTweener.Instance.DestroyContext(tweenContext);

        return true;
    }

    /// <summary>
    /// Recomputes the volume of every live source from configured levels and current coefficients;
    /// with audioEnvVolume 0.8, musicVolCoeff 0.5, volumeFadeCoeff 1 and dialogFadeCoeff 0.25 the
    /// ambient gets 0.8*0.5*1*0.25 = 0.1. Only currentAmbient and currentOv are updated, not older
    /// ambient or overlay controllers still in their lists.
    /// </summary>
    void ApplyVolume()
    {
        foreach (var effect in activeEffects)
            effect.link.SetVolume(GameConfig.Instance.audioEffectVolume * sfxVolCoeff * volumeFadeCoeff);

        if (currentAmbient != null)
            currentAmbient.link.SetVolume(GameConfig.Instance.audioEnvVolume * musicVolCoeff * volumeFadeCoeff  * dialogFadeCoeff);
        
        if (currentOv != null)
            currentOv.link.SetVolume(GameConfig.Instance.audioOvVolume * sfxVolCoeff * volumeFadeCoeff);
        
        foreach (var loop in activeLoops)
            loop.link.SetVolume(GameConfig.Instance.audioLoopVolume * sfxVolCoeff * volumeFadeCoeff);
    }
    
    #region Sound functions

    /// <summary>
    /// Both coefficients are stored and applied at once to all live sources, and sounds started
    /// later use them when they start.
    /// </summary>
    public void SetVolumeCoeffs(float _sfxVolCoeff, float _musicVolCoeff)
    {
        sfxVolCoeff = _sfxVolCoeff;
        musicVolCoeff = _musicVolCoeff;

        ApplyVolume();
    }
    
    public static void InvokeSetVolumeCoeffs(float _sfxVolCoeff, float _musicVolCoeff)
    {
        // Static entry point that does nothing when no manager instance exists.
        if (DynamicManager<AudioManager>.Instance != null)
            DynamicManager<AudioManager>.Instance.SetVolumeCoeffs(_sfxVolCoeff, _musicVolCoeff);
    }

    private void PlayEffect(AudioClip clip, object issuer)
    {
        // A null clip plays nothing; otherwise a pooled source is started and tracked until Update
        // sees it finish.
        if (clip == null) return;

        var effect = effectsStack.GetObject(transform);
        effect.link.TweenContext = tweenContext;
        effect.link.audio.clip = clip;
        effect.link.SetVolume(PlayerSettings.Instance.EffectsVolume * sfxVolCoeff * volumeFadeCoeff);
        effect.link.audio.Play();

        activeEffects.AddLast(effect);
    }

    private void PlayEnv(AudioClip clip, object issuer)
    {
        // The issuer is recorded even for a null clip, so a later zero-ID Play from the same
        // issuer still routes to the ambient channel.
        lastAmbientIssuer = issuer;

        if (clip == null)
        {
            StopEnv();
            return;
        }
        
        // Requesting the clip that is already current keeps it running instead of restarting it.
        if (currentAmbient != null && clip == currentAmbient.link.audio.clip) return;
        
        // The previous ambient is stopped before the new one starts, so only one ambient is ever
        // current.
        StopEnv();

        var ambient = ambientStack.GetObject(transform);
        ambient.link.TweenContext = tweenContext;
        ambient.link.SmoothStart(clip, GameConfig.Instance.audioEnvVolume * musicVolCoeff * volumeFadeCoeff * dialogFadeCoeff);

        currentAmbient = ambient;
        activeAmbient.AddLast(ambient);
    }

    public void MuteEnv()
    {
        if (currentAmbient != null)
            currentAmbient.link.Mute();
    }
    
    public void StopEnv()
    {
        // Clears currentAmbient first, then stops every listed ambient controller, not only the
        // current one.
        currentAmbient = null;
        for (var currentNode = activeAmbient.First; currentNode != null; currentNode = currentNode.Next)
            currentNode.Value.link.SmoothStop();
    }
    
    public void UnmuteEnv()
    {
        if (currentAmbient != null)
            currentAmbient.link.Unmute();
    }

    private void PlayLoop(AudioClip clip, object target)
    {
        // A null target uses the single loose loop; a non-null target gets its own loop in
        // bindedLoops.
        if (target == null)
        {
            // A different clip, including null, replaces the loose loop; the same clip leaves it
            // playing.
            if (looseLoop == null || clip != looseLoop.link.audio.clip)
            {
                if (looseLoop != null) { 
                    looseLoop.link.SmoothStop();
                    looseLoop = null;
                }

                if (clip != null)
                {
                    looseLoop = loopStack.GetObject(transform);
                    looseLoop.link.TweenContext = tweenContext;
                    looseLoop.link.SmoothStart(clip, GameConfig.Instance.audioLoopVolume * sfxVolCoeff * volumeFadeCoeff);

                    activeLoops.AddLast(looseLoop);
                }

            }
        } else
        {
            if (bindedLoops.ContainsKey(target))
            {
                // The same clip for the same target is a no-op; otherwise the old loop is stopped
                // and its entry removed before a new one is added, so Add never meets an existing
                // key.
                if (bindedLoops[target].link.audio.clip == clip)
                    return;

                bindedLoops[target].link.SmoothStop();
                bindedLoops.Remove(target);
            }

            if (clip != null)
            {
                LoopSoundObjectCollector.Controller loop = loopStack.GetObject(transform);
                loop.link.TweenContext = tweenContext;
                loop.link.SmoothStart(clip, GameConfig.Instance.audioLoopVolume * sfxVolCoeff * volumeFadeCoeff);

                bindedLoops.Add(target, loop);
                activeLoops.AddLast(loop);
            }
        }
    }

    /// <summary>
    /// Mutes the loose loop and every target loop without stopping them; UnmuteLoop reverses this.
    /// </summary>
    public void MuteLoop()
    {
        if (looseLoop != null)
            looseLoop.link.Mute();

        foreach (var pair in bindedLoops)
            if (pair.Value != null)
                pair.Value.link.Mute();
    }
    
    public void StopLoop()
    {
        // Forgets all loop references, then stops every listed loop; Update later returns each to
        // the pool once it stops playing.
        looseLoop = null;
        bindedLoops.Clear();

        for (LinkedListNode<LoopSoundObjectCollector.Controller> currentNode = activeLoops.First; currentNode != null; currentNode = currentNode.Next)
            currentNode.Value.link.SmoothStop();
    }

    public void StopLoopCloseup()
    {
        // Keys are collected first and removed after the loop, because the dictionary cannot be
        // changed while it is enumerated; only loops bound to a UnitVisualizer whose master is in
        // closeup are stopped.
        var lst = new List<object>();
        foreach (var pair in bindedLoops)
            if ((pair.Key is UnitVisualizer) && (pair.Key as UnitVisualizer).master.isCloseup)
            {
                lst.Add(pair.Key);
                pair.Value.link.SmoothStop();
            }

        foreach (var obj in lst)
            bindedLoops.Remove(obj);
    }

    public void UnmuteLoop()
    {
        if (looseLoop != null)
            looseLoop.link.Unmute();
        
        foreach (var pair in bindedLoops)
            if (pair.Value != null)
                pair.Value.link.Unmute();
    }
    
    public bool OvIsPlaying
    {
        get
        {
            // True while an overlay clip is requested but not yet delivered, or while the current
            // overlay source is playing.
            return ovRequested || (currentOv != null && currentOv.link.audio.isPlaying);
        }
    }

    private void PlayOv(AudioClip clip, object issuer)
    {
        ovRequested = false;
        lastOvIssuer = issuer;

        if (clip == null)
        {
            // An overlay from a Video_Visualizer mutes ambient and loops while it plays; a null
            // clip from such an issuer unmutes them before stopping the overlay.
            if (issuer != null && issuer is Video_Visualizer)
            {
                UnmuteEnv();
                UnmuteLoop();
            }

            StopOv();
            return;
        }
        
        // Any current overlay is stopped before the new one starts, even when it is the same clip,
        // unlike the ambient channel.
        StopOv();
        if (issuer != null && issuer is Video_Visualizer)
        {
            MuteEnv();
            MuteLoop();
        }

        var ov = ovStack.GetObject(transform);
        ov.link.TweenContext = tweenContext;
        ov.link.SmoothStart(clip, GameConfig.Instance.audioOvVolume * sfxVolCoeff * volumeFadeCoeff);

        currentOv = ov;
        activeOv.AddLast(ov);
    }

    public void MuteOv()
    {
        if (currentOv != null) {
            currentOv.link.Mute();
        }
    }

    public void StopOv()
    {
        if (currentOv != null)
        {
            currentOv.link.SmoothStop();
            currentOv = null;
        }
    }
    
    public void UnmuteOv()
    {
        if (currentOv != null)
            currentOv.link.Unmute();
    }

    #endregion

    private void PurgeCache(bool global)
    {
        // Calls Flush on every non-null item of the chosen table; the table itself stays until
        // DoCache replaces it.
        SoundItem[][] cache = global ? globalCache : localCache;

        if (cache != null)
            for (int i = 0; i < cache.Length; ++i)
                if (cache[i] != null)
                    for (int j = 0; j < cache[i].Length; ++j)
                        if (cache[i][j] != null)
                            cache[i][j].Flush();
    }

    private SoundItem TryCache( SoundItem[][] cache, int id0, int id1)
    {
        // Returns null instead of throwing when the table, row or item is missing or id0 or id1 is
        // past the end.
        if ( cache != null && cache.Length > id0 && cache[id0] != null && cache[id0].Length > id1 && cache[id0][id1] != null)
            return cache[id0][id1];
        return null;
    }

    private SoundItem GetSound(SoundID id)
    {
        return GetSound(id.id0, id.id1);
    }

    private SoundItem GetSound(int id0, int id1)
    {
        // The local item is used unless it is missing or empty. A missing local item falls back to
        // the global one. An empty local item gives way to the global item if there is one, and is
        // otherwise returned as is: local [2][3] empty and global [2][3] present yields the global
        // item.
        SoundItem item = TryCache(localCache, id0, id1);
        if (item == null)
            return TryCache(globalCache, id0, id1);
        else if (item.isEmpty)
        {
            SoundItem globalItem = TryCache(globalCache, id0, id1);
            if (globalItem == null)
                return item;
            else return globalItem;
        }
            
        return item;
    }

    /// <summary>
    /// Coroutine that rebuilds one table. It waits a frame, flushes the old items, allocates rows
    /// shaped like sounds and waits another frame. It then creates the items in order, waiting each
    /// frame until the current one is Loaded or Error before making the next, so items load one at
    /// a time. CheckCache reports the table present as soon as it is allocated, before its items
    /// finish loading.
    /// </summary>
    public IEnumerator DoCache(bool global, SoundFileDesc[][] sounds)
    {
        yield return null;
        
        PurgeCache(global);

        SoundItem[][] cache;
        if (global)
            cache = globalCache = new SoundItem[sounds.Length][];
        else
            cache = localCache = new SoundItem[sounds.Length][];

        for (int i = 0; i < cache.Length; ++i)
            cache[i] = new SoundItem[sounds[i].Length];

        yield return null;

        for (int i = 0; i < cache.Length; ++i)
            cache[i] = new SoundItem[sounds[i].Length];

        for (int i = 0; i < cache.Length; ++i)
            for (int j = 0; j < cache[i].Length; ++j)
            {
                cache[i][j] = new SoundItem(sounds[i][j]);
                while (cache[i][j].Status != DataStatus.Error && cache[i][j].Status != DataStatus.Loaded)
                    yield return null;
            }
    }
    
    /// <summary>
    /// Plays the id only when its item exists, is not empty and has Ambient or Loop type; effects
    /// and overlays are ignored here.
    /// </summary>
    public void SelectivePlay(SoundID id, object issuer = null)
    {
        SoundItem item = GetSound(id);
        if (item != null && !item.isEmpty)
            if (item.sndType == SoundFileDesc.SndType.Ambient || item.sndType == SoundFileDesc.SndType.Loop)
                Play(id, issuer);
    }

    public static void InvokePlay(SoundID id, object issuer = null)
    {
        if (DynamicManager<AudioManager>.IsAlive)
            DynamicManager<AudioManager>.Instance.Play(id, issuer);
    }
    
    public void Play(SoundID id, object issuer = null)
    {
        // Defaults to the effect channel.
        SoundFileDesc.SndType type = SoundFileDesc.SndType.Effect;
        
        SoundItem item = GetSound(id);
        // An id with no item falls back to the silence sound.
        if (item == null)
            item = GetSound(SoundID.Silence());

        // A zero SoundID with an issuer goes to the channel that issuer last used, checked as
        // ambient, then overlay, then bound loop; if none matches it stays an effect. Any other id
        // uses the item's own type.
        if (issuer != null && id.id0 == 0 && id.id1 == 0)
        {
            if (lastAmbientIssuer == issuer)
                type = SoundFileDesc.SndType.Ambient;
            else if (lastOvIssuer == issuer)
                type = SoundFileDesc.SndType.Overlay;
            else if (bindedLoops.ContainsKey(issuer))
                type = SoundFileDesc.SndType.Loop;
        }
        else
            type = item.sndType;

        // The clip is delivered through RequestClip to the channel's play method together with the
        // issuer.
        if (type == SoundFileDesc.SndType.Effect)
            item.RequestClip(PlayEffect, issuer); 
        
        if (type == SoundFileDesc.SndType.Ambient)
            item.RequestClip(PlayEnv, issuer);
        
        if (type == SoundFileDesc.SndType.Loop)
            item.RequestClip(PlayLoop, issuer);
            
        if (type == SoundFileDesc.SndType.Overlay)
        {
            ovRequested = true;
            item.RequestClip(PlayOv, issuer);
        }
    }

    public bool CheckCache(bool global)
    {
        if (global)
            return globalCache != null;
        else
            return localCache != null;
    }

    /// <summary>
    /// For each controller whose source is not playing, clears its clip, removes it from the list
    /// and flushes it back to the pool; nothing is returned while audio is turned off. The next
    /// node is read before removal because removing a node unlinks it.
    /// </summary>
    private void CleanupUnusedSounds<BASE, CTL> (LinkedList<CTL> effectsList, ObjectCollector<Transform>.Collector<CTL> stack) 
        where BASE : SoundObjectBase
        where CTL : SoundObjectCollectorBase<BASE>.Controller, new()
    {
        if (effectsList.Count > 0)
        {
            LinkedListNode<CTL> currentEffect = effectsList.First;
            LinkedListNode<CTL> nextEffect = null;
            while (currentEffect != null)
            {
                nextEffect = currentEffect.Next;
                if (!currentEffect.Value.link.audio.isPlaying && !ausioIsPaused)
                {
                    currentEffect.Value.link.audio.clip = null;
                    
                    effectsList.Remove(currentEffect);
                    stack.Flush(currentEffect.Value);
                }
                
                currentEffect = nextEffect;
            }
        }
    }

    // Finished sounds are returned to their pools
    void Update()
    {
        // Every channel's list is checked each frame.
        CleanupUnusedSounds<EffectSoundObject, EffectSoundObjectCollector.Controller>(activeEffects, effectsStack);
        CleanupUnusedSounds<AmbientSoundObject, AmbientSoundObjectCollector.Controller>(activeAmbient, ambientStack);
        CleanupUnusedSounds<LoopSoundObject, LoopSoundObjectCollector.Controller>(activeLoops, loopStack);
        CleanupUnusedSounds<OverlaySoundObject, OverlaySoundObjectCollector.Controller>(activeOv, ovStack);
    }

    /// <summary>
    /// Silences every live source through volumeFadeCoeff rather than stopping it, and saves the
    /// overlay's playback time.
    /// </summary>
    public void TurnOff()
    {
        volumeFadeCoeff = 0f;
        ausioIsPaused = true;

        if (currentOv != null)
            ovPos = currentOv.link.audio.time;
        
        ApplyVolume();
    }

    /// <summary>
    /// Restores full fade volume and restarts the current overlay at the saved time before
    /// reapplying volumes.
    /// </summary>
    public void TurnOn()
    {
        volumeFadeCoeff = 1f;
        ausioIsPaused = false;

        if (currentOv != null)
        {
            currentOv.link.audio.Play();
            currentOv.link.audio.time = ovPos;
            currentOv.link.audio.Play();
        }

        ApplyVolume();
    }

    /// <summary>
    /// Tween callback: stores each tweened value and reapplies volumes so the ambient follows the
    /// fade.
    /// </summary>
    private bool DialogFadeCoeffSet(uint id, float curValue)
    {
        dialogFadeCoeff = curValue;
        ApplyVolume();
        return false;
    }

    public void DialogFadeIn()
    {
        float endValue = GameConfig.Instance.dialogMusicTargetCoeff;
        // The duration scales with the remaining distance, so a partial fade takes proportionally
        // less time: with dialogMusicTargetCoeff 0.25 and dialogMusicFadeTime 2, fading from 1
        // takes |1-0.25|/0.75*2 = 2 and from 0.625 takes 1.
        float time = Mathf.Abs(dialogFadeCoeff - endValue) / (1.0f - endValue) * GameConfig.Instance.dialogMusicFadeTime;

        // Both directions use dialogTweenUid, so a fade out started mid-fade addresses the same
        // tweened value.
        SimpleTweener.Instance.Tween(dialogTweenUid, dialogFadeCoeff, endValue, time, true, false, null, DialogFadeCoeffSet, false, true, tweenContext);
    }

    public void DialogFadeOut()
    {
        float endValue = GameConfig.Instance.dialogMusicTargetCoeff;
        // The same proportion toward 1: from 0.25 with target 0.25 and fade time 2 it takes
        // |0.25-1|/0.75*2 = 2.
        float time = Mathf.Abs(dialogFadeCoeff - 1.0f) / (1.0f - endValue) * GameConfig.Instance.dialogMusicFadeTime;

        SimpleTweener.Instance.Tween(dialogTweenUid, dialogFadeCoeff, 1.0f, time, true, false, null, DialogFadeCoeffSet, false, true, tweenContext);
    }
}
