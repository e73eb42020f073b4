/*
 * Shows one tooltip at a time, built from a text mesh and a three-piece bar stretched to the
 * text's width. Each Show call stores a ToolTipTarget as the pending target and asks the current
 * tooltip to hide. Update then runs a state machine: Inactive picks up the pending target, PreShow
 * waits for its delay, and Show grows and fades in while moving from a source point toward a
 * target point. Wait holds for the configured lifetime, and Hide shrinks back before returning to
 * Inactive. Scene and closeup transitions discard the pending target.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class ToolTip : MonoBehaviour, ICloseupEventsReceiver, ISceneEventsReceiver
{
    #region PUBLIC_TYPES
    /// <summary>
    /// Under UpdatePosParams, GivenPos keeps the position from Init, MousePos takes the position
    /// once at pop-in, and Follow tracks its transform or the mouse every frame.
    /// </summary>
    public enum ShowManner
    {
        GivenPos,
        MousePos,
        Follow
    }
    /// <summary>
    /// One tooltip request: its text, the transform and camera it tracks, its delay, and a start
    /// and end point in interface-camera space. The tooltip moves between these two points as it
    /// appears.
    /// </summary>
    public class ToolTipTarget
    {
        public string text { get; private set; }

        public Transform transform { get; private set; }

        public Camera camera { get; private set; }

        public float popInDelay;

        Vector3 sourcePosition;
        Vector3 targetPosition;

        Vector2 posOffset;

        public ShowManner showManner;

        public ToolTipTarget()
        {
        }

        /// <summary>
        /// Falls back to the mouse position when either the transform or the camera is missing.
        /// </summary>
        public Vector3 GetScreenPos(Transform tr)
        {
            if (tr == null || camera == null)
                return Input.mousePosition;

            return camera.WorldToScreenPoint(tr.position);
        }
        /// <summary>
        /// The implicit Vector3 to Vector2 conversion drops the depth.
        /// </summary>
        public Vector2 GetScreenPosV2(Transform tr)
        {
            return GetScreenPos(tr);
        }

        /// <summary>
        /// The offset is the gap between the interface-camera ray origins of the two targets'
        /// screen points, so the tooltip travels from startTarget's spot toward finalTarget's spot
        /// as it grows.
        /// </summary>
        public void Init(ShowManner manner, float zOffset, Transform finalTarget, Transform startTarget, Camera cam, float showDelay, string tooltipText)
        {
            transform = startTarget;

            camera = cam;

            var startPos = GetScreenPosV2(transform);
            var posOffset = (Vector2)(InterfaceCamera.Instance.Cam.ScreenPointToRay(GetScreenPosV2(finalTarget)).origin - InterfaceCamera.Instance.Cam.ScreenPointToRay(startPos).origin);

            Init(manner, zOffset, posOffset, startPos, showDelay, tooltipText);
        }

        public void Init(ShowManner manner, float zOffset, Vector2 animOffset, Transform target, Camera cam, float showDelay, string tooltipText)
        {
            transform = target;

            camera = cam;

            Init(manner, zOffset, animOffset, GetScreenPos(transform), showDelay, tooltipText);
        }

        /// <summary>
        /// Unprojects the screen point through the interface camera and keeps only x and y. Depth
        /// is set to zOffset, so every position stays on the tooltip's own plane.
        /// </summary>
        public void Init(ShowManner manner, float zOffset, Vector2 animOffset, Vector3 mousePosition, float showDelay, string tooltipText)
        {
            text = tooltipText;

            posOffset = animOffset;

            showManner = manner;

            popInDelay = showDelay;

            var ray = InterfaceCamera.Instance.Cam.ScreenPointToRay(mousePosition);
            var rayOrigin = ray.origin;
            sourcePosition.x = rayOrigin.x;
            sourcePosition.y = rayOrigin.y;
            sourcePosition.z = zOffset;

            targetPosition = sourcePosition;
            targetPosition.x += posOffset.x;
            targetPosition.y += posOffset.y;
        }

        /// <summary>
        /// GivenPos never moves, and MousePos waits until its delay has gone below zero. Follow,
        /// and that one MousePos update, take the source from the transform, or from the mouse when
        /// there is no transform.
        /// </summary>
        public void UpdatePosParams(Vector3 mousePosition)
        {
            if (showManner == ShowManner.GivenPos)
                return;

            if (showManner == ShowManner.MousePos)
            {
                // After switching to GivenPos, this call still takes the current position, so
                // later calls leave the tooltip where it popped in.
                if (popInDelay < 0)
                    showManner = ShowManner.GivenPos;
                else
                    return;
            }

            Vector3 newSourcePosition;

            if (transform != null)
            {
                // A transform seen through the interface camera is already in that space, so its
                // world position is used directly. Transforms seen by other cameras are projected
                // through the screen.
                if (camera == Interface.Instance.camera)
                    newSourcePosition = transform.position;
                else
                {
                    newSourcePosition = InterfaceCamera.Instance.Cam.ScreenPointToRay(GetScreenPos(transform)).origin;
                }
            }
            else
            {
                newSourcePosition = InterfaceCamera.Instance.Cam.ScreenPointToRay(mousePosition).origin;
            }

            // Only x and y change, so depth stays at zOffset from Init.
            sourcePosition.x = newSourcePosition.x;
            sourcePosition.y = newSourcePosition.y;

            targetPosition = sourcePosition;
            targetPosition.x += posOffset.x;
            targetPosition.y += posOffset.y;
        }

        /// <summary>
        /// Linear interpolation between the two points: source (0,0), target (2,1) and ratio 0.5
        /// give (1,0.5).
        /// </summary>
        public Vector3 GetCurrentPos(float completionRatio)
        {
            return sourcePosition + (targetPosition - sourcePosition) * completionRatio;
        }
    }
    public enum Phase
    {
        Inactive,
        PreShow,
        Show,
        Hide,
        Wait
    }
    #endregion

    #region PUBLIC_MEMBERS
    public Transform leftCorner;
    public Transform rightCorner;
    public Transform middle;
    public TextMesh textMesh;
    #endregion

    #region NON_PUBLIC_MEMBERS
    /// <summary>
    /// Instanced materials whose alpha is faded; they are set up only when tooltipFade is on.
    /// </summary>
    Material[] barMaterials;
    Material[] textMaterials;
    Renderer leftRenderer;
    Renderer rightRenderer;
    Renderer middleRenderer;
    Renderer textRenderer;
    Vector3 textMeshOrigScale;
    Transform thisTr;
    float zOffset;
    Vector3 middleScale;
    /// <summary>
    /// Half-width of the middle bar at its original scale, used to stretch the bar to the text.
    /// </summary>
    float middleWidth;
    /// <summary>
    /// Fade timer that counts up in Show and down in Hide; popInTimeLimit is its full length.
    /// </summary>
    float popInTimePassed;
    float popInTimeLimit;
    float showTimeLeft;
    /// <summary>
    /// Progress from 0 to 1 that drives scale, alpha and position.
    /// </summary>
    float curCompletionRatio;
    #endregion

    #region GAMEPROPERTIES
    public static ToolTip Instance = null;

    public Phase phase { get; private set; }

    public ToolTipTarget currentTarget { get; private set; }
    public ToolTipTarget nextTarget { get; private set; }
    #endregion

    #region UNITY_METHODS
    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;

        if (SceneEventProcessor.Instance != null)
            SceneEventProcessor.Instance.RemoveEventsReceiver(this);

        if (CloseupEventProcessor.Instance != null)
            CloseupEventProcessor.Instance.RemoveEventsReceiver(this);
    }

    void Awake()
    {
        if (Instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        Instance = this;

        thisTr = transform;
        // The tooltip's own depth becomes the plane on which every target places it.
        zOffset = thisTr.position.z;

        currentTarget = null;
        nextTarget = null;

        middleRenderer = middle.renderer;
        middleWidth = middleRenderer.bounds.extents.x;
        middleScale = middle.localScale;

        phase = Phase.Inactive;

        if (GameConfig.Instance.tooltipFade)
        {
            leftRenderer = leftCorner.renderer;
            rightRenderer = rightCorner.renderer;
            textRenderer = textMesh.renderer;

            // Reading materials gives this renderer its own copies. Assigning that same array to
            // the corner renderers makes all three bar pieces share them, so the alpha loop fades
            // the whole bar through one array.
            barMaterials = middleRenderer.materials;
            middleRenderer.materials = barMaterials;
            leftRenderer.materials = barMaterials;
            rightRenderer.materials = barMaterials;

            textMaterials = textRenderer.materials;
            textRenderer.materials = textMaterials;
        }

        textMeshOrigScale = textMesh.transform.localScale;

        // Starts hidden, with the pieces switched off.
        SetActive(false);
    }

    void Start()
    {
        SceneEventProcessor.Instance.AddEventsReceiver(this);
        CloseupEventProcessor.Instance.AddEventsReceiver(this);
    }
	#endregion

    /// <summary>
    /// Each Show overload returns false and changes nothing when msgId is invalid. Otherwise it
    /// replaces any pending target, wakes Update and asks the current tooltip to hide; the new one
    /// starts once Update reaches Inactive.
    /// </summary>
    public bool Show(Transform startTarget, Transform endTarget, Camera cam, StringsHelper msgId, float delay, ShowManner manner)
    {
    	if (!msgId.IsValid)
    		return false;

        nextTarget = new ToolTipTarget();
        nextTarget.Init(manner, zOffset, endTarget, startTarget, cam, delay, msgId.GetString());

        enabled = true;

        InitiateHide();

        return true;
    }
    public bool Show(Transform target, Camera cam, StringsHelper msgId, Vector2 animOffset, float delay, ShowManner manner)
    {
    	if (!msgId.IsValid)
    		return false;
        
        nextTarget = new ToolTipTarget();
        nextTarget.Init(manner, zOffset, animOffset, target, cam, delay, msgId.GetString());

        enabled = true;

        InitiateHide();

    	return true;
    }

    public bool Show(Vector3 mousePosition, StringsHelper msgId, Vector2 animOffset, float delay, ShowManner manner)
    {
    	if (!msgId.IsValid)
    		return false;
        
        nextTarget = new ToolTipTarget();
        nextTarget.Init(manner, zOffset, animOffset, mousePosition, delay, msgId.GetString());

        enabled = true;

        InitiateHide();

    	return true;
    }
    
    #region SCENE_EVENTS_METHODS
    public void OnSceneTransitionComplete(bool isFadeIn)
	{
	}
	/// <summary>
	/// A scene change drops the pending target and hides the current one.
	/// </summary>
	public void OnSceneTransitionBegin(bool isFadeIn)
	{
        nextTarget = null;
		InitiateHide();
	}
	#endregion

	#region CLOSEUP_EVENT_METHODS
    public void OnCloseupTransitionComplete(bool isPopIn)
	{
	}
	/// <summary>
	/// A closeup change drops only the pending target; the visible tooltip finishes its cycle.
	/// </summary>
	public void OnCloseupTransitionBegin(bool isPopIn)
	{
        nextTarget = null;
	}
	#endregion

    /// <summary>
    /// Divides the text's original scale by the tooltip's scale times the multiplier, so the text
    /// is back to its original size once the tooltip reaches full scale. For example, a multiplier
    /// of 2 halves the text's local scale while the tooltip scales to 2.
    /// </summary>
    void SetupTextScale(float scaleMultiplier)
    {
        var textScale = textMeshOrigScale;
        var toolTipScale = thisTr.localScale * scaleMultiplier;

        textScale.x /= toolTipScale.x;
        textScale.y /= toolTipScale.y;
        textScale.z /= toolTipScale.z;

        textMesh.transform.localScale = textScale;
    }
    /// <summary>
    /// When fading is on, alpha equals the completion ratio for both bar and text. Scale is ratio
    /// times multiplier, so a ratio of 0 collapses the tooltip to nothing.
    /// </summary>
    void SetAlphaAndScale(float scaleMultiplier)
    {
        if (GameConfig.Instance.tooltipFade)
        {
            for (var i = 0; i < barMaterials.Length; ++i)
            {
                var curColor = barMaterials[i].color;
                curColor.a = curCompletionRatio;
                barMaterials[i].color = curColor;
            }

            for (var i = 0; i < textMaterials.Length; ++i)
            {
                var curColor = textMaterials[i].color;
                curColor.a = curCompletionRatio;
                textMaterials[i].color = curColor;
            }
        }

        thisTr.localScale = Vector3.one * curCompletionRatio * scaleMultiplier;
    }
    void SetPosition()
    {
        thisTr.position = currentTarget.GetCurrentPos(curCompletionRatio);
    }
    void SetActive(bool status)
    {
        textMesh.gameObject.SetActive(status);
        leftCorner.gameObject.SetActive(status);
        rightCorner.gameObject.SetActive(status);
        middle.gameObject.SetActive(status);
    }
    /// <summary>
    /// First lays the tooltip out at ratio 1 and scale 1 with its pieces active, and measures the
    /// rendered text there. It then resets to ratio 0, deactivates the pieces and enters PreShow.
    /// </summary>
    void InitiateShow()
    {
        FontManager.Instance.RenderTextMesh(textMesh, currentTarget.text, 0, 0);

        curCompletionRatio = 1f;

        SetAlphaAndScale(1f);
        SetupTextScale(GameConfig.Instance.ToolTipSizeMultiplier);

        SetPosition();

        SetActive(true);

        var textWidth = textMesh.renderer.bounds.extents.x;

        var curMiddleScale = middleScale;
        // The middle bar's width is scaled by the ratio of the text's half-width to its own:
        // middleWidth 0.5 and textWidth 1.5 triple its x scale.
        curMiddleScale.x = middleScale.x * (textWidth / middleWidth);

        middle.localScale = curMiddleScale;

        var curMiddlePos = middle.position;

        // The corners sit one text half-width to each side of the middle bar's centre.
        var leftPos = curMiddlePos;
        leftPos.x -= textWidth;
        var rightPos = curMiddlePos;
        rightPos.x += textWidth;

        leftCorner.position = leftPos;
        rightCorner.position = rightPos;

        // Back to zero so the real appearance starts collapsed and transparent.
        curCompletionRatio = 0f;

        showTimeLeft = GameConfig.Instance.toolTipLifeTime;

        popInTimeLimit = GameConfig.Instance.toolTipFadeTime;
        popInTimePassed = 0f;

        SetAlphaAndScale(GameConfig.Instance.ToolTipSizeMultiplier);

        SetPosition();

        SetActive(false);

        phase = Phase.PreShow;
    }
    /// <summary>
    /// A PreShow tooltip was never visible, so it goes straight to Inactive. Show and Wait switch
    /// to Hide, which counts popInTimePassed down from its current value, so a half-grown tooltip
    /// shrinks back in half the fade time. Inactive and Hide are left unchanged.
    /// </summary>
    public void InitiateHide()
    {
        if (phase == Phase.PreShow)
        {
            phase = Phase.Inactive;
            return;
        }
        else if (phase == Phase.Inactive || phase == Phase.Hide)
            return;

        phase = Phase.Hide;
    }
    void Update()
    {
        switch (phase)
        {
            // Picks up the pending target if there is one; otherwise Update turns itself off.
            case Phase.Inactive:
                if (nextTarget != null)
                {
                    currentTarget = nextTarget;
                    nextTarget = null;

                    InitiateShow();
                }
                else
                    enabled = false;

                break;

            case Phase.PreShow:
                // Once the delay has run out, the tooltip is placed and activated at ratio 0 and
                // starts growing.
                currentTarget.popInDelay -= PerformanceManager.Instance.DeltaTime;
                if (currentTarget.popInDelay <= 0)
                {
                    currentTarget.UpdatePosParams(Input.mousePosition);

                    SetActive(true);
                    SetAlphaAndScale(GameConfig.Instance.ToolTipSizeMultiplier);
                    SetPosition();

                    phase = Phase.Show;
                }

                break;

            case Phase.Show:
                popInTimePassed += PerformanceManager.Instance.DeltaTime;
                // Show adds time and then shares Hide's body; the phase checks below tell the two
                // apart.
                goto case Phase.Hide;

            case Phase.Hide:

                if (phase == Phase.Hide)
                    popInTimePassed -= PerformanceManager.Instance.DeltaTime;

                // The ratio is clamped to 0..1; for example, a limit of 0.25 with 0.1 passed gives
                // 0.4.
                curCompletionRatio = popInTimePassed / popInTimeLimit;

                if (curCompletionRatio < 0)
                    curCompletionRatio = 0;
                else if (curCompletionRatio > 1)
                    curCompletionRatio = 1;

                currentTarget.UpdatePosParams(Input.mousePosition);

                SetAlphaAndScale(GameConfig.Instance.ToolTipSizeMultiplier);
                SetPosition();

                // Show moves to Wait at full size. Hide reaches Inactive at zero and switches the
                // pieces off.
                if (phase == Phase.Show)
                {
                    if (popInTimePassed >= popInTimeLimit)
                        phase = Phase.Wait;
                }
                else
                {
                    if (popInTimePassed <= 0)
                    {
                        SetActive(false);

                        phase = Phase.Inactive;
                    }
                }

                break;

            case Phase.Wait:
                // Wait keeps full scale and alpha and keeps following its target until the
                // lifetime runs out.
                if (showTimeLeft > 0)
                {
                    currentTarget.UpdatePosParams(Input.mousePosition);
                    SetPosition();

                    showTimeLeft -= PerformanceManager.Instance.DeltaTime;
                }
                else
                {
                    // Forcing GivenPos freezes the position while the tooltip hides.
                    currentTarget.showManner = ShowManner.GivenPos;
                    InitiateHide();
                }

                break;
        }
    }
}
