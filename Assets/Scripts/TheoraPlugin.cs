/*
 * Loads encoded video clips into a native decoding library and shows their decoded frames as a
 * texture on a Unity material. The single active TheoraPlugin component initializes the library
 * with two callbacks, advances it every Update, and drains the messages it sends. Each Clip is
 * created from a byte array, registered in the shared clipById map, and bound to a material with
 * SetupMaterial. When the library reports a new frame for a clip id, the callback finds that Clip
 * and copies its frame buffer into the texture. Disabling the component disposes every registered
 * clip and shuts the library down.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;




/// <summary>
/// Drives the native library. Only the component that stores itself in Instance calls PluginUpdate
/// or reacts to frames.
/// </summary>
public class TheoraPlugin : MonoBehaviour
{

/// <summary>
/// Passes the message and frame callback pointers. A return of 0 is treated as failure by DoInit.
/// </summary>
[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int Init(IntPtr msgcallback, IntPtr videocallback, [MarshalAs(UnmanagedType.Bool)]bool useDirectMode);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern void Deinit();


    /// <summary>
    /// Pixel layouts the library can write. SetupMaterial picks RGB24 textures for the layouts
    /// without alpha and ARGB32 for the rest.
    /// </summary>
    public enum TheoraOutputMode
    {
        TH_UNDEFINED = 0,
        TH_RGB = 1,
        TH_RGBA = 2,
        TH_RGBX = 3,
        TH_ARGB = 4,
        TH_XRGB = 5,
        TH_BGR = 6,
        TH_BGRA = 7,
        TH_BGRX = 8,
        TH_ABGR = 9,
        TH_XBGR = 10,
        TH_GREY = 11,
        TH_GREY3 = 12,
        TH_GREY3A = 13,
        TH_GREY3X = 14,
        TH_AGREY3 = 15,
        TH_XGREY3 = 16
    }

/// <summary>
/// Returns a clip id, or a negative value on failure, which is what Clip.Error tests.
/// </summary>
[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int LoadClip(IntPtr data, uint sz, [MarshalAs(UnmanagedType.I4)]TheoraOutputMode mode, [MarshalAs(UnmanagedType.Bool)]bool usePow2);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern void UnloadClip(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int PlayClip(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int StopClip(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int PauseClip(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int RestartClip(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int ClipSeekTime(int id, float time);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int ClipSeekFrame(int id, int frame);


[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int GetClipFrameSize(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int GetClipHeight(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int GetClipWidth(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int GetClipTexWidth(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int GetClipTexHeight(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int GetClipNumFrames(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern float GetClipDuration(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern float GetClipFPS(int id);

[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern float GetClipTimePos(int id);


/// <summary>
/// Hands the library the pinned buffer it will write decoded frames into.
/// </summary>
[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int SetClipFrameBuffer(int id, IntPtr buffer);

/// <summary>
/// A return of 0 makes SetupMaterial drop direct mode and use the byte buffer.
/// </summary>
[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern int CheckBufferSignature(int id, IntPtr buffer);

/// <summary>
/// Advances the library by the frame time. Frame and message callbacks can come back through the
/// delegates given to Init.
/// </summary>
[DllImport ("libtheoraplugin.i686", CallingConvention = CallingConvention.Cdecl)]
private static extern void PluginUpdate(float delta_time);


/// <summary>
/// One loaded clip, its cached properties and the texture and buffers it shares with the native
/// side.
/// </summary>
public class Clip : IDisposable
{
    /// <summary>
    /// A negative Id means LoadClip failed.
    /// </summary>
    public bool   Error   { get { return Id < 0; } }
    public int    Id      { get; private set; }
    public TheoraOutputMode Mode    { get; private set; }
    
    private Material material;
    private Texture  origTexture;
    string textureName;
    private Vector2  origScale;
    private Texture2D clipTexture;
    private bool directMode;
    private Color32[] texBuffer;
    private IntPtr texBufferPtr;
    /// <summary>
    /// Pins either texBuffer or fallbackTextBuffer, whichever the native side writes into, so its
    /// address stays fixed.
    /// </summary>
    private GCHandle texBufferHandle;
    /// <summary>
    /// Raw frame bytes, 4 per pixel, used when frames can't be written straight into texBuffer.
    /// </summary>
    private byte[] fallbackTextBuffer;

    /// <summary>
    /// Read once in the constructor. Only GetTimePos asks the library each time.
    /// </summary>
    readonly int frameSize;
    readonly int height;
    readonly int width;
    readonly int numframes;
    readonly float duration;
    readonly float fps;

    private Clip() {}


    /// <summary>
    /// Pins data only for the LoadClip call and adds the clip to clipById when the id is valid.
    /// Requires DoInit to have created clipById.
    /// </summary>
    public Clip(byte[] data, TheoraOutputMode mode, bool usePow2)
    {

        Mode = mode;
        uint size = (uint) data.Length;
        GCHandle pinnedArray = GCHandle.Alloc(data, GCHandleType.Pinned);
        IntPtr pointer = pinnedArray.AddrOfPinnedObject();

        

       Id = LoadClip(pointer, size, Mode, usePow2);
       pinnedArray.Free();
       if( Id < 0 ) { Dispose(); }
       else {
            clipById.Add(Id, this);
        }

        frameSize = GetClipFrameSize(Id);
        height    = GetClipHeight(Id);
        width     = GetClipWidth(Id);
        numframes = GetClipNumFrames(Id);
        duration  = GetClipDuration(Id);
        fps       = GetClipFPS(Id);

    }

    /// <summary>
    /// Unloads the native clip only while it is still in clipById, restores the material's original
    /// texture and scale, frees the pinned buffer and destroys the texture.
    /// </summary>
    public void Dispose()
    {

        if( clipById.ContainsKey(Id) )
        {
            UnloadClip(Id);
            clipById.Remove(Id);
        }

        if( material != null ) 
        { 
            material.SetTexture(textureName, origTexture);
            material.SetTextureScale(textureName, origScale);
            material = null;  
            origTexture = null;
        }

        if( fallbackTextBuffer != null || texBuffer != null )
        {
            texBufferPtr = IntPtr.Zero;
            texBufferHandle.Free();
            texBuffer = null;
            fallbackTextBuffer = null;
        }

        if( clipTexture != null ) 
        { 
            UnityEngine.Object.Destroy(clipTexture);
            clipTexture = null;
        }

    }

    public void Unload()
    {
        Dispose();
    }
    /// <summary>
    /// Each playback method returns true when the native call returns nonzero.
    /// </summary>
    public bool Play()
    {
        return (PlayClip(Id) != 0);
    }
    public bool Stop()
    {
        return (StopClip(Id) != 0);
    }
    public bool Pause()
    {
        return (PauseClip(Id) != 0);
    }
    public bool Restart()
    {
        return (RestartClip(Id) != 0);
    }
    public bool SeekTime(float time)
    {
        return (ClipSeekTime(Id, time) != 0);
    }
    public bool SeekFrame(int frameNo)
    {
        return (ClipSeekFrame(Id, frameNo) != 0);
    }

    public int GetFrameSize() { return frameSize; }
    public int GetHeight() { return height; }
    public int GetWidth()  { return width; }
    public int GetNumFrames()  { return numframes; }
    public float GetDuration()  { return duration; }
    public float GetFps() { return fps; }
    /// <summary>
    /// Queried from the library on every call, unlike the cached values.
    /// </summary>
    public float GetTimePos() 
    { 
        return GetClipTimePos(Id);

    }

    /// <summary>
    /// Call after a successful load. Saves the material's current texture and scale so Dispose can
    /// restore them.
    /// </summary>
    public void SetupMaterial(Material _material, string _textureName = "_MainTex")
    {

        material         = _material;
        textureName = _textureName;
        origTexture      = material.GetTexture(textureName);
        origScale        = material.GetTextureScale(textureName);

        if( Mode == TheoraOutputMode.TH_RGB  ||
            Mode == TheoraOutputMode.TH_RGBX || 
            Mode == TheoraOutputMode.TH_XRGB ||
            Mode == TheoraOutputMode.TH_BGR  ||
            Mode == TheoraOutputMode.TH_BGRX ||
            Mode == TheoraOutputMode.TH_XBGR ||
            Mode == TheoraOutputMode.TH_GREY3 ||
            Mode == TheoraOutputMode.TH_GREY ||
            Mode == TheoraOutputMode.TH_GREY3X ||
            Mode == TheoraOutputMode.TH_XGREY3 )
        {
            // The texture uses the library's texture size, which can be larger than the video
            // size.
            clipTexture = new Texture2D(GetClipTexWidth(Id), GetClipTexHeight(Id), TextureFormat.RGB24, false);
        }
        else
        {
            clipTexture = new Texture2D(GetClipTexWidth(Id), GetClipTexHeight(Id), TextureFormat.ARGB32, false);
        }

        clipTexture.filterMode = FilterMode.Bilinear;
        clipTexture.wrapMode   = TextureWrapMode.Clamp;
        clipTexture.anisoLevel = 1;
        clipTexture.name = "TheoraPlugin's video id#" + Id.ToString();
        clipTexture.Apply();

        // texBuffer always matches the texture's pixel count. Frames reach the texture through it
        // in both modes.
        texBuffer = clipTexture.GetPixels32();

        // Only RGBX and RGBA use direct mode, where the pinned Color32 array itself receives the
        // frames.
        if( Mode == TheoraOutputMode.TH_RGBX || 
            Mode == TheoraOutputMode.TH_RGBA ) { directMode = true; texBufferHandle = GCHandle.Alloc(texBuffer, GCHandleType.Pinned);}
        else { directMode = false; 
               fallbackTextBuffer = new byte[GetClipFrameSize(Id)];
               texBufferHandle = GCHandle.Alloc(fallbackTextBuffer, GCHandleType.Pinned);
             }

        texBufferPtr = texBufferHandle.AddrOfPinnedObject();

        if( directMode )
        {
            // Fills each pixel with a fixed value pattern before asking the library to check the
            // buffer.
            for( int i=0; i<texBuffer.Length; ++i )
            {
                texBuffer[i].a = 31;
                texBuffer[i].b = 63;
                texBuffer[i].g = 127;
                texBuffer[i].r = 255;
            }

            // On rejection, the pinned Color32 handle is released and a pinned byte buffer of one
            // frame's size replaces it.
            if( CheckBufferSignature(Id, texBufferPtr) == 0 ) 
            { 
                texBufferPtr = IntPtr.Zero;
                texBufferHandle.Free(); 
                directMode = false; 
                fallbackTextBuffer = new byte[GetClipFrameSize(Id)];
                texBufferHandle = GCHandle.Alloc(fallbackTextBuffer, GCHandleType.Pinned);
                texBufferPtr = texBufferHandle.AddrOfPinnedObject();
            }
        }


        material.SetTexture(textureName, clipTexture);
        // Scales the material so only the video area of the texture shows. Example: width 320 in a
        // 512-wide texture gives 0.625, and height 240 in 256 gives 239.5 / 256, about 0.936.
        Vector2 texUsedPortion = new Vector2(1.0f * GetClipWidth(Id)/GetClipTexWidth(Id), 
                                             (GetClipHeight(Id)-0.5f)/GetClipTexHeight(Id));

        material.SetTextureScale(textureName, new Vector2(origScale.x * texUsedPortion.x, 
                                                          origScale.y * texUsedPortion.y ) );
    
        // Runs last so the library gets the final buffer pointer after any fallback.
        SetClipFrameBuffer(Id, texBufferPtr);
    }


    /// <summary>
    /// Called from OnNewFrameReceived. Copies the current frame buffer into the texture and uploads
    /// it with Apply.
    /// </summary>
    public void CommitNewFrame()
    {
        
        if( directMode )
        {
            clipTexture.SetPixels32(texBuffer);
            clipTexture.Apply();
        }
        else
        {
            
            // Each source pixel takes 4 bytes. Bytes 0–2 become r, g, b, byte 3 is skipped, and
            // alpha is forced to 255. Example: pixel 2 reads bytes 8, 9 and 10. When the byte
            // buffer runs out, the remaining texture pixels keep their old values.
            int dataBufferPos = 0;
            for( int i=0; i<texBuffer.Length; ++i )
            {
                texBuffer[i].a = 255; 
                texBuffer[i].b = fallbackTextBuffer[dataBufferPos+2];
                texBuffer[i].g = fallbackTextBuffer[dataBufferPos+1];
                texBuffer[i].r = fallbackTextBuffer[dataBufferPos];

                dataBufferPos = dataBufferPos + 4;
                if( dataBufferPos >= fallbackTextBuffer.Length ) break;

            }
            clipTexture.SetPixels32(texBuffer);
            clipTexture.Apply();
        }

    }

} // Clip class



/// <summary>
/// Returns null when the id isn't registered.
/// </summary>
public static Clip GetClip(int clipid) { if( clipById.ContainsKey(clipid) ) return clipById[clipid]; else return null; }



/// <summary>
/// Queue size at which new messages are counted in missedMsgNum instead of stored.
/// </summary>
private const int MSG_LIMIT = 25;

/// <summary>
/// Guards messages and missedMsgNum between MessageReceived and ProcessMessages.
/// </summary>
private volatile Semaphore msgLock = new Semaphore( 1,1 );
private volatile Queue<string> messages = new Queue<string>();
/// <summary>
/// The callback delegates are kept in fields so they stay referenced while the native side holds
/// their function pointers.
/// </summary>
private MessageReceiveCallback messageCallback;
private IntPtr messageCallbackPtr;
private delegate void MessageReceiveCallback(IntPtr iMessage);

private static bool initFailed = false;
private FrameReceiveCallback onNewFrameCallback;
private IntPtr onNewFrameCallbackPtr;
private delegate void FrameReceiveCallback(int clipID);
public static TheoraPlugin Instance;

private volatile int missedMsgNum;

/// <summary>
/// Static map of id to Clip, created in DoInit and shared by every Clip.
/// </summary>
private static volatile Dictionary<int, Clip> clipById;

/// <summary>
/// Copies each native message as an ANSI string. With 25 queued, each further message only
/// increments missedMsgNum.
/// </summary>
private void MessageReceived(IntPtr iMessage)
{
    msgLock.WaitOne();
    if( messages.Count < MSG_LIMIT )
    {
        messages.Enqueue( Marshal.PtrToStringAnsi(iMessage) );
    }
    else
    {
       missedMsgNum++;
    }
    msgLock.Release();
}

private void DoInit()
{
    // initFailed is static, so after one failed Init no component tries again. Awake and OnEnable
    // both call this, and the second call returns early because Instance is set.
    if( initFailed || Instance != null ) return;
    Instance = this;
    messageCallback = MessageReceived;
    messageCallbackPtr = Marshal.GetFunctionPointerForDelegate(messageCallback);

    onNewFrameCallback = OnNewFrameReceived;
    onNewFrameCallbackPtr = Marshal.GetFunctionPointerForDelegate(onNewFrameCallback);
    clipById = new Dictionary<int, Clip>();

    // The library isn't told to use direct mode here.
    if( Init(messageCallbackPtr, onNewFrameCallbackPtr, false) == 0 )
    {
        initFailed = true;
    }
    ProcessMessages();
}

private void DoDeinit()
{
    if( initFailed || Instance != this ) return;

    // The map is copied and cleared first, so each Dispose below skips UnloadClip and only
    // restores materials and frees buffers before Deinit runs.
    Dictionary<int, Clip> tClips = new Dictionary<int, Clip>(clipById);
    clipById.Clear();

    foreach( var pair in tClips )
    {
        pair.Value.Dispose();
    }

    Deinit();
    Instance = null;
    ProcessMessages();
}


void Awake()
{
    DoInit();

}

void OnEnable()
{
    DoInit();
}

void OnDisable()
{
    DoDeinit();
}

/// <summary>
/// Empties the queue and resets the missed count under the lock, without using the messages.
/// </summary>
private void ProcessMessages()
{
    msgLock.WaitOne();
    while( messages.Count > 0 )
    {
        messages.Dequeue();
    }
    if( missedMsgNum > 0 ) 
    { 
        missedMsgNum = 0;
        
    }
    msgLock.Release();
}

void Update()
{
    if( Instance == this )
    {
        PluginUpdate(Time.deltaTime);
        ProcessMessages(); 
    }
}

/// <summary>
/// Looks up the clip by id and commits its frame. The id must be present in clipById.
/// </summary>
private void OnNewFrameReceived(int clipId)
{
 
    clipById[clipId].CommitNewFrame();

}

}
