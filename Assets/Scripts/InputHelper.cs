using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Routes the mouse to the game. Interface constructs it and ticks it every frame. A press goes to
/// the input slaves, the last grabbed first, until one answers other than Skip. The fallback slave
/// (the first grabbed, see CheckFallback) is asked last and gets rays from the interface camera;
/// the others get rays from the scene or closeup camera. Drag and Rotate leave the object with the
/// slave that named it: it follows or turns with the pointer once the pointer has moved more than
/// dragEnableRadius (in screen heights; PreDrag until then), and the release comes back to that
/// slave as OnInputEvent(obj). A Drag answered to a release goes on with the button up until the
/// next release. Hover targets without a collider get OnHoverIn every tick; one with a collider
/// gets OnHoverIn when its collider comes under the pointer and OnHoverOut when it leaves. Nothing
/// reaches a slave or target while one of its lock nodes is locked (a slave grabbed without nodes
/// uses the "GameScene" node), nor anything while the "InputHelper" node is locked, except the
/// fallback slave while ForceEnableInterfaceInput is set. A registered tutorial page sees every
/// press first and lets it through only when its CheckPosition accepts it.
/// </summary>
public class InputHelper
{
    public enum InputPhase
    {
        Idle,
        PreDrag,
        Drag,
    }

    public enum ActionType
    {
        Skip,
        Hit,
        Drag,
        Rotate,
    }

    public class ActionInfo
    {
        public ActionType type;
        public GameObject obj;
        // With Drag: the object is placed at the pointer less offset.
        public bool moveObject;
        public Vector3 offset;
        public bool useCustomConvertionInfo;

        public static ActionInfo Construct(ActionType type, GameObject obj = null, bool moveObject = false,
            float dx = 0, float dy = 0, float dz = 0)
        {
            ActionInfo info = new ActionInfo();
            info.type = type;
            info.obj = obj;
            info.moveObject = moveObject;
            info.offset = new Vector3(dx, dy, dz);
            return info;
        }
    }

    /// <summary>
    /// Gives the world point under a screen point at the depth of an object or of a fixed point.
    /// </summary>
    public class ObjectConversionInfo
    {
        private Camera cam;
        private Transform obj;
        private Vector3 position;

        public static ObjectConversionInfo Construct(Camera cam, Transform obj)
        {
            ObjectConversionInfo info = new ObjectConversionInfo();
            info.cam = cam;
            info.obj = obj;
            return info;
        }

        public static ObjectConversionInfo Construct(Camera cam, Vector3 position)
        {
            ObjectConversionInfo info = new ObjectConversionInfo();
            info.cam = cam;
            info.position = position;
            return info;
        }

        public Vector3 GetPosition(Vector3 mousePosition)
        {
            mousePosition.z = cam.WorldToScreenPoint(obj != null ? obj.position : position).z;
            return cam.ScreenToWorldPoint(mousePosition);
        }
    }

    private class Slave
    {
        public IInputSlave slave;
        public HLMNodeBase[] lockNodes;
    }

    private class HoverTarget
    {
        public IHoverSlave slave;
        public Collider collider;
        public bool hovered;
    }

    public static InputHelper Instance { get; private set; }

    public InputPhase Phase { get; private set; }

    public bool ForceEnableInterfaceInput { get; set; }

    private Camera interfaceCam, sceneCam, closeupCam;
    private float dragEnableRadius;

    private List<Slave> slaves = new List<Slave>();
    private IInputSlave fallback;
    private List<HoverTarget> hoverTargets = new List<HoverTarget>();
    private HoverTarget hovered;
    private TutorialPage_Base constraint;

    private HLMNodeBase inputLock, sceneLock;
    private bool wasLocked;

    private Slave dragSlave;
    private ActionInfo drag;
    private Camera dragCam;
    private ObjectConversionInfo dragConversion, customConversion;
    private Vector3 pressPosition;
    private float lastAngle;

    public InputHelper(Camera interfaceCam, Camera sceneCam, Camera closeupCam, float dragEnableRadius)
    {
        this.interfaceCam = interfaceCam;
        this.sceneCam = sceneCam;
        this.closeupCam = closeupCam;
        this.dragEnableRadius = dragEnableRadius;
        Instance = this;
    }

    /// <summary>
    /// A repeated grab keeps one entry, moved to the front of the queue with the new nodes.
    /// </summary>
    public void GrabInput(IInputSlave slave, HLMNodeBase[] lockNodes = null)
    {
        Slave s = slaves.Find(x => x.slave == slave);
        if (s == null)
        {
            s = new Slave();
            s.slave = slave;
        }
        else
            slaves.Remove(s);
        s.lockNodes = lockNodes;
        slaves.Add(s);
    }

    public void ReleaseInput(IInputSlave slave)
    {
        Slave s = slaves.Find(x => x.slave == slave);
        if (s == null)
            return;
        slaves.Remove(s);
        if (s == dragSlave)
            EndDrag();
    }

    /// <summary>
    /// Makes the first grabbed slave the fallback, once.
    /// </summary>
    public void CheckFallback()
    {
        if (fallback == null && slaves.Count > 0)
            fallback = slaves[0].slave;
    }

    /// <summary>
    /// A collider already registered passes to the new slave; the old one is hovered out first.
    /// </summary>
    public void AddHoverTarget(IHoverSlave slave, Collider collider, Camera cam = null)
    {
        HoverTarget t = collider != null ? hoverTargets.Find(x => x.collider == collider) : null;
        if (t == null)
        {
            t = new HoverTarget();
            t.collider = collider;
            hoverTargets.Add(t);
        }
        else if (t == hovered)
        {
            hovered = null;
            t.slave.OnHoverOut(collider.gameObject, Input.mousePosition, Phase);
        }
        t.slave = slave;
    }

    public void RemoveHoverTarget(IHoverSlave slave)
    {
        if (hovered != null && hovered.slave == slave)
            hovered = null;
        hoverTargets.RemoveAll(x => x.slave == slave);
    }

    public void RemoveHoverTarget(Collider collider)
    {
        if (hovered != null && hovered.collider == collider)
            hovered = null;
        hoverTargets.RemoveAll(x => x.collider == collider);
    }

    public bool CheckHoverSubscription(Collider collider, IHoverSlave slave = null)
    {
        return hoverTargets.Exists(x => x.collider == collider && (slave == null || x.slave == slave));
    }

    public void SetObjectConversionInfo(ObjectConversionInfo info)
    {
        customConversion = info;
    }

    public void RegisterTutorialConstraint(TutorialPage_Base page)
    {
        constraint = page;
    }

    public void RemoveTutorialConstraint()
    {
        TutorialPage_Base page = constraint;
        constraint = null;
        if (page != null)
            page.OnRemoveConstraint();
    }

    public void Deinit()
    {
        EndDrag();
        slaves.Clear();
        hoverTargets.Clear();
        hovered = null;
        fallback = null;
        constraint = null;
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Hovers first, then the button. A forced tick only refreshes the hovers, so it may run again
    /// in the same frame.
    /// </summary>
    public void Tick(bool isCloseup, bool force = false)
    {
        Vector3 mouse = Input.mousePosition;
        Camera gameCam = isCloseup ? closeupCam : sceneCam;

        if (inputLock == null)
            inputLock = HLMNodeBase.FindNode("InputHelper");
        bool locked = inputLock != null && inputLock.IsLocked;

        UpdateHover(mouse, gameCam, isCloseup, locked);
        if (force)
            return;

        // A press in the tick after an unlock may be the click that closed a popup.
        if (Input.GetMouseButtonDown(0))
            Press(mouse, gameCam, locked || wasLocked);
        wasLocked = locked;

        UpdateDrag(mouse);
        if (Input.GetMouseButtonUp(0))
            Release(mouse, gameCam);
    }

    private void Press(Vector3 mouse, Camera gameCam, bool locked)
    {
        // A drag that went on after its release ends with the next release.
        if (drag != null)
            return;
        bool forced = ForceEnableInterfaceInput && fallback != null;
        if (locked && !forced)
            return;
        if (constraint != null)
        {
            if (!constraint.CheckPosition(mouse))
                return;
            RemoveTutorialConstraint();
        }

        pressPosition = mouse;
        Slave[] order = slaves.ToArray();
        for (int i = order.Length - 1; i >= 0; i--)
        {
            Slave s = order[i];
            if (!slaves.Contains(s))
                continue;
            if (!(forced && s.slave == fallback) && (locked || Blocked(s.lockNodes)))
                continue;
            ActionInfo info = s.slave.OnInputEvent(null, GetRay(s, mouse, gameCam), mouse, NormPos(mouse));
            if (info.type == ActionType.Skip)
                continue;
            if (info.type != ActionType.Hit && info.obj != null)
                StartDrag(s, info, gameCam, InputPhase.PreDrag);
            return;
        }
    }

    private void Release(Vector3 mouse, Camera gameCam)
    {
        if (drag == null)
            return;
        Slave s = dragSlave;
        ActionInfo info = s.slave.OnInputEvent(drag.obj, GetRay(s, mouse, gameCam), mouse, NormPos(mouse));
        if (info.type != ActionType.Skip && info.type != ActionType.Hit && info.obj != null && slaves.Contains(s))
            StartDrag(s, info, gameCam, InputPhase.Drag);
        else
            EndDrag();
    }

    private void StartDrag(Slave s, ActionInfo info, Camera gameCam, InputPhase phase)
    {
        dragSlave = s;
        drag = info;
        dragCam = s.slave == fallback ? interfaceCam : gameCam;
        dragConversion = info.useCustomConvertionInfo && customConversion != null ?
            customConversion : ObjectConversionInfo.Construct(dragCam, info.obj.transform);
        customConversion = null;
        Phase = phase;
        if (phase == InputPhase.Drag)
            lastAngle = PointerAngle(Input.mousePosition);
    }

    private void EndDrag()
    {
        dragSlave = null;
        drag = null;
        dragConversion = null;
        Phase = InputPhase.Idle;
    }

    /// <summary>
    /// Rotate turns the object about its z axis by the pointer's turn around the object's centre on
    /// screen.
    /// </summary>
    private void UpdateDrag(Vector3 mouse)
    {
        if (drag == null)
            return;
        if (drag.obj == null)
        {
            EndDrag();
            return;
        }
        if (Phase == InputPhase.PreDrag)
        {
            if (((Vector2)(mouse - pressPosition)).magnitude <= dragEnableRadius * Screen.height)
                return;
            Phase = InputPhase.Drag;
            lastAngle = PointerAngle(pressPosition);
        }

        if (drag.type == ActionType.Drag)
        {
            if (drag.moveObject)
                drag.obj.transform.position = dragConversion.GetPosition(mouse) - drag.offset;
        }
        else
        {
            float angle = PointerAngle(mouse);
            float delta = angle - lastAngle;
            if (delta > 180)
                delta -= 360;
            else if (delta < -180)
                delta += 360;
            drag.obj.transform.Rotate(0, 0, delta);
            lastAngle = angle;
        }
    }

    private float PointerAngle(Vector3 mouse)
    {
        Vector3 centre = dragCam.WorldToScreenPoint(drag.obj.transform.position);
        return Mathf.Atan2(mouse.y - centre.y, mouse.x - centre.x) / Mathf.Deg2Rad;
    }

    /// <summary>
    /// A target without a collider that accepts the hover (the interface over a slot) keeps the
    /// pointer from the scene. Scene colliders are found with the interface's click masks: layer 10
    /// in a closeup, anything but 12, 10 and 2 in a scene.
    /// </summary>
    private void UpdateHover(Vector3 mouse, Camera gameCam, bool isCloseup, bool locked)
    {
        if (constraint != null && constraint.CheckHoverPosition(mouse))
            RemoveTutorialConstraint();

        bool taken = false;
        foreach (HoverTarget t in hoverTargets.ToArray())
        {
            if ((object)t.collider != null)
                continue;
            bool open = (!locked || (ForceEnableInterfaceInput && t.slave == fallback)) &&
                        !Blocked(t.slave.GetHoverLockNodes());
            if (open)
            {
                t.hovered = true;
                if (t.slave.OnHoverIn(null, mouse, Phase))
                    taken = true;
            }
            else if (t.hovered)
            {
                t.hovered = false;
                t.slave.OnHoverOut(null, mouse, Phase);
            }
        }

        HoverTarget under = null;
        RaycastHit hit;
        if (!taken && !locked && Physics.Raycast(gameCam.ScreenPointToRay(mouse), out hit, Mathf.Infinity,
                isCloseup ? 1 << 10 : ~((1 << 12) | (1 << 10) | (1 << 2))))
        {
            under = hoverTargets.Find(x => x.collider == hit.collider);
            if (under != null && Blocked(under.slave.GetHoverLockNodes()))
                under = null;
        }
        if (under == hovered)
            return;
        if (hovered != null)
            hovered.slave.OnHoverOut(hovered.collider != null ? hovered.collider.gameObject : null, mouse, Phase);
        hovered = under;
        if (under != null)
            under.slave.OnHoverIn(under.collider.gameObject, mouse, Phase);
    }

    private bool Blocked(HLMNodeBase[] lockNodes)
    {
        if (lockNodes == null)
        {
            if (sceneLock == null)
                sceneLock = HLMNodeBase.FindNode("GameScene");
            return sceneLock != null && sceneLock.IsLocked;
        }
        foreach (HLMNodeBase node in lockNodes)
            if (node.IsLocked)
                return true;
        return false;
    }

    private Ray GetRay(Slave s, Vector3 mouse, Camera gameCam)
    {
        return (s.slave == fallback ? interfaceCam : gameCam).ScreenPointToRay(mouse);
    }

    /// <summary>
    /// Position from the screen centre in screen heights: x &lt;= 0 is left of the centre.
    /// </summary>
    private Vector2 NormPos(Vector3 mouse)
    {
        return new Vector2((mouse.x - Screen.width * 0.5f) / Screen.height,
                           (mouse.y - Screen.height * 0.5f) / Screen.height);
    }
}
