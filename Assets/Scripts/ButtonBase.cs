using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// A round button of the interface, hit when an interface-space point lies within radius of it.
/// Buttons register by id, the first one awake with an id keeping it. A button starts hidden, moved
/// by hideShift from its place; SetState slides it in or out over GameConfig.buttonsShowHideTime
/// and it takes no hits while hidden or moving.
/// </summary>
public abstract class ButtonBase : MonoBehaviour
{
    public int id;
    public float radius = 0.05f;
    public Vector3 hideShift;
    public CursorManager.CursorType cursorType = CursorManager.CursorType.Action;

    protected float sqrRadius;
    protected bool moving;

    private bool state;
    private Vector3 shownPos;
    private float viewX;

    private static Dictionary<int, ButtonBase> byId = new Dictionary<int, ButtonBase>();
    private static List<ButtonBase> instances = new List<ButtonBase>();

    public static IEnumerable<ButtonBase> Instances
    {
        get { return instances; }
    }

    public static ButtonBase GetButtonByID(int id)
    {
        ButtonBase button;
        byId.TryGetValue(id, out button);
        return button;
    }

    public static CursorManager.CursorType GetCursorByID(int id)
    {
        return GetButtonByID(id).cursorType;
    }

    /// <summary>
    /// Returns the id of the first button hit, or -1.
    /// </summary>
    public static int TryHit(Vector2 globalPos, bool turnOff)
    {
        foreach (ButtonBase button in instances)
            if (button.CheckHit(globalPos, turnOff))
                return button.id;
        return -1;
    }

    public Vector2 Position
    {
        get { return transform.position; }
    }

    public float Radius
    {
        get { return radius; }
    }

    protected virtual void Awake()
    {
        sqrRadius = radius * radius;
        shownPos = transform.position;
        transform.position = shownPos + hideShift;
        if (!byId.ContainsKey(id))
            byId.Add(id, this);
        instances.Add(this);
    }

    void Start()
    {
        ReInitPos(true);
    }

    protected virtual void OnDisable()
    {
        HOTween.Kill(transform);
        transform.position = state ? shownPos : shownPos + hideShift;
        moving = false;
    }

    void OnDestroy()
    {
        instances.Remove(this);
        ButtonBase button;
        if (byId.TryGetValue(id, out button) && ReferenceEquals(button, this))
            byId.Remove(id);
    }

    public virtual bool CheckHit(Vector2 globalPos, bool turnOff)
    {
        return state && !moving && gameObject.activeInHierarchy && (globalPos - Position).sqrMagnitude < sqrRadius;
    }

    public void SetState(bool state)
    {
        if (state == this.state)
            return;
        this.state = state;
        moving = true;
        HOTween.Kill(transform);
        HOTween.To(transform, GameConfig.Instance.buttonsShowHideTime, new TweenParms()
            .Prop("position", state ? shownPos : shownPos + hideShift).OnComplete(OnMoveComplete));
    }

    private void OnMoveComplete()
    {
        moving = false;
    }

    /// <summary>
    /// The first call notes where the button stands across the interface camera's width; later
    /// calls put it back there for the current screen aspect.
    /// </summary>
    public void ReInitPos(bool init)
    {
        Vector3 camPos = InterfaceCamera.Instance.transform.position;
        float halfWidth = InterfaceCamera.Instance.Cam.orthographicSize * ScreenConfig.screenAspect;
        if (init)
        {
            viewX = (shownPos.x - camPos.x) / halfWidth;
            return;
        }
        shownPos.x = camPos.x + viewX * halfWidth;
        HOTween.Kill(transform);
        transform.position = state ? shownPos : shownPos + hideShift;
        moving = false;
    }
}
