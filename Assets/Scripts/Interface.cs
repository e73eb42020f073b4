/*
 * Runs the game's on-screen interface: the bottom inventory panel, the top button row, the iSpy
 * word panel, and the routing of clicks, drags and hovers into the scene. Inventory items live in
 * three linked lists. Items scrolled off the left get negative slot numbers, the visible slots
 * count from 0, and items scrolled off the right continue after the visible count. Inventory
 * operations first mark visualizers in visMovePending, then call SyncGui, which animates only the
 * marked items to their slots. State changes go through the pendState and pendTopState setters,
 * and Update counts down the auto-hide timers. Slot layout can be saved with TakeSnapshot and is
 * restored by the next LoadInventory through the static save field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#region Help Classes

/// <summary>
/// Awake registers the interface with InputHelper as both input and hover slave, and with
/// inventoryLock for node events. Start and LoadInventory register it with LogicalUnitProcessor for
/// state-change records.
/// </summary>
public class Interface : ManagerBase, IHLMEventsReceiver, IHoverSlave, IInputSlave,
    ILogicalChangeReceiver
{
    #region Condition Codes

    // ReSharper disable InconsistentNaming

    private int sceneCode = -1;

    /// <summary>
    /// Holds the loaded Inventory. UnloadInventory destroys its game object, so a replaced
    /// inventory does not outlive the next load.
    /// </summary>
    private Inventory inventory;

    // ReSharper restore InconsistentNaming

    private int hashCode;

    /// <summary>
    /// Generated lazily. RegenerateCodes always writes the same constant here, so every Interface
    /// object reports the same SceneCode, and Equals treats any two of them as equal.
    /// </summary>
    public int SceneCode
    {
        get
        {
            if (sceneCode < 0)
                RegenerateCodes();
            return sceneCode;
        }
    }

    /// <summary>
    /// sceneCode is fixed, and hashCode mixes it with HelperFuncs.SessionId by XOR. The hash
    /// therefore changes from session to session, while Equals, which compares only SceneCode, does
    /// not.
    /// </summary>
    private void RegenerateCodes()
    {
        sceneCode = 0x1FF0000;
        hashCode = sceneCode ^ HelperFuncs.SessionId;
    }

    #endregion

    /// <summary>
    /// Checked for null by the static Invoke helpers. When it is null they do nothing, except
    /// InvokeEmitISpyParticleEffect, which still runs the callback.
    /// </summary>
    public static Interface Instance = null;

    /// <summary>
    /// Calls RegenerateCodes first if needed, so the hash is stable from the first call onward for
    /// the whole session.
    /// </summary>
    public override int GetHashCode()
    {
        if (sceneCode < 0)
            RegenerateCodes();
        return hashCode;
    }

    public override bool Equals(object obj)
    {
        Interface theInterface = obj as Interface;
        if (theInterface == null) return false;
        return SceneCode == theInterface.SceneCode;
    }

    /// <summary>
    /// If the base class refuses the disable, nothing is torn down. Otherwise the interface
    /// unregisters from the processor and input, shuts InputHelper down, and destroys the fade and
    /// tween contexts. This ends every animation started with those contexts. Each singleton is
    /// null-checked, so a missing one is simply skipped.
    /// </summary>
    protected override bool OnDisable()
    {
        if (!base.OnDisable())
            return false;
        if (LogicalUnitProcessor.Instance != null)
            LogicalUnitProcessor.Instance.RemoveEventsReceiver(this);
        if (InputHelper.Instance != null)
        {
            InputHelper.Instance.ReleaseInput(this);
            InputHelper.Instance.RemoveHoverTarget(this);
            InputHelper.Instance.Deinit();
        }
        if (ObjectFader.Instance != null)
            ObjectFader.Instance.DestroyContext(fadeContext);
        if (SimpleTweener.Instance != null)
            SimpleTweener.Instance.DestroyContext(tweenContext);
        return true;
    }

    /// <summary>
    /// Undoes the AddEventsReceiver that Awake made on inventoryLock, so the lock stops calling
    /// OnNodeEvent on a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        if (inventoryLock != null)
            inventoryLock.RemoveEventsReceiver(this);
    }

    /// <summary>
    /// Setup order matters here. The camera lookups and the InputHelper come first, then the
    /// contexts, the lock nodes, the panel tween IDs, the interface zones, and finally the panel
    /// layout. Every later SyncGui call relies on the contexts and tween IDs already existing.
    /// </summary>
    protected override bool Awake()
    {
        if (!base.Awake())
            return false;

        // Each camera falls back to Camera.main when its own singleton is missing. The hover
        // registration below reads InterfaceCamera.Instance directly and has no such fallback.
        Camera interfaceCam = InterfaceCamera.Instance != null ? InterfaceCamera.Instance.Cam : Camera.main;
        Camera sceneCam = SceneCamera.Instance != null ? SceneCamera.Instance.Cam : Camera.main;
        Camera closeupCam = CloseupCamera.Instance != null ? CloseupCamera.Instance.Cam : Camera.main;

        // The new object is not stored in a variable. The lines below reach it through
        // InputHelper.Instance.
        new InputHelper(interfaceCam, sceneCam, closeupCam, dragEnableRadius);
        InputHelper.Instance.GrabInput(this, new HLMNodeBase[] { interfaceLock });
        InputHelper.Instance.CheckFallback();
        InputHelper.Instance.AddHoverTarget(this, null, InterfaceCamera.Instance.Cam);

        fadeContext = ObjectFader.Instance.CreateContext();
        tweenContext = SimpleTweener.Instance.CreateContext();

        // When either of these nodes is locked, buttons, scene activation and going back are all
        // refused.
        sceneLock = HLMNodeBase.FindNode("GameScene");
        gameEventsLock = HLMNodeBase.FindNode("GameEventsCounter");
        inventoryLock.AddEventsReceiver(this);

        // Each panel gets one id, used for every show or hide tween of that panel and as its
        // reference key with InterfaceCamera.
        inventoryPanelTweenID = HelperFuncs.GenUID();
        ispyPanelTweenID = HelperFuncs.GenUID();

        CalculateInterfaceZones();
        InitializeInterface();
        return true;
    }

    /// <summary>
    /// Registration only happens when the asset loader, the interface camera and the logical
    /// processor all exist. When registration happens, the camera parameters are updated and the
    /// load queue is unreferenced.
    /// </summary>
    private void Start()
    {
        if ((AssetLoader.Instance != null) && (InterfaceCamera.Instance != null) &&
            (LogicalUnitProcessor.Instance != null))
        {
            LogicalUnitProcessor.Instance.AddEventsReceiverDelayed(this);
            InterfaceCamera.Instance.UpdateCameraParams(this);
            AssetLoader.Instance.UnrefLoadQueue();
        }
    }

    /// <summary>
    /// The lists and pending sets are cleared first, so no later SyncGui touches stale visualizers.
    /// Each interface visualizer then has its animations aborted and is reparented back under the
    /// inventory's transform. Unity destroys children along with their parent, so the DestroyObject
    /// call below removes the visualizers together with the inventory.
    /// </summary>
    public void UnloadInventory()
    {
        visMovePending.Clear();
        visMoveGlobal.Clear();
        invObjsLeft.Clear();
        invObjsRight.Clear();
        invObjs.Clear();

        if (inventory != null)
        {
            foreach (UnitVisualizer viz in inventory.visualizers)
            {
                InterfaceState_Visualizer vis = viz as InterfaceState_Visualizer;
                if (vis == null)
                    continue;
                vis.AbortMoveAndScale(tweenContext);
                vis.SetParent(inventory.transform);
            }
        }

        visHelper = null;
        if (inventory != null)
            DestroyObject(inventory.gameObject);
        inventory = null;
    }

    /// <summary>
    /// Starts from a clean state through UnloadInventory. Each visualizer is first set to its
    /// logical unit's current state, then reparented under the interface. Next, either the pending
    /// snapshot's slot layout is restored, or the visible slots are rebuilt from the live unit
    /// states.
    /// </summary>
    public void LoadInventory(Inventory inv)
    {
        UnloadInventory();
        LogicalUnitProcessor.Instance.AddEventsReceiverDelayed(this);
        inventory = inv;

        UnitVisualizer[] visualizers = inventory.visualizers;
        visHelper = new UnitVisualizerHelper(visualizers);

        for (int i = 0; i < visualizers.Length; i++)
        {
            // Visualizers whose unit name is unknown to the processor keep whatever state they
            // already had.
            if (LogicalUnitProcessor.Instance.units.ContainsKey(visualizers[i].UnitName))
                visualizers[i].SetCurrentState(
                    LogicalUnitProcessor.Instance.units[visualizers[i].UnitName].currentStateNum, false);

            InterfaceState_Visualizer vis = visualizers[i] as InterfaceState_Visualizer;
            if (vis == null)
                continue;
            vis.SetParent(transform);
        }

        if (save != null)
        {
            // SavedSlot returns 0 for items that have no saved slot, so those items sort between
            // the positive and the negative slots. They are then skipped below because they appear
            // in none of the three dictionaries.
            foreach (UnitVisualizer viz in visualizers.OrderByDescending(SavedSlot))
            {
                if (!(viz is InterfaceState_Visualizer))
                    continue;

                InterfaceState_Visualizer vis = viz as InterfaceState_Visualizer;
                LinkedList<InterfaceState_Visualizer> targetList = null;
                string key = vis.UniqueKey;
                // Taken from the highest stored slot number down, so AddFirst leaves each list in
                // slot order.
                if (save.invLBVisSlots.ContainsKey(key))
                    targetList = invObjsLeft;
                else if (save.invRBVisSlots.ContainsKey(key))
                    targetList = invObjsRight;
                else if (save.invVisSlots.ContainsKey(key))
                    targetList = invObjs;

                if (targetList == null)
                    continue;
                // Example: saved visible slots 2, 1, 0 arrive in that order. Adding each to the
                // front gives [0, 1, 2]. Left slots -1 then -2 give [-2, -1], so the last node
                // holds -1.
                targetList.AddFirst(vis);
            }

            // Items are placed at once, without animation, using the same numbering as SyncGui.
            // Example: left [A, B], visible [C, D, E], right [F] puts B at -1, A at -2, C at 0, D
            // at 1, E at 2 and F at 3.
            LinkedListNode<InterfaceState_Visualizer> node = invObjsLeft.Last;
            int i = -1;
            for (; node != null; node = node.Previous)
            {
                SetInvObj(node.Value, i);
                i--;
            }

            node = invObjs.First;
            i = 0;
            for (; node != null; node = node.Next)
            {
                SetInvObj(node.Value, i);
                i++;
            }

            node = invObjsRight.First;
            for (; node != null; node = node.Next)
            {
                SetInvObj(node.Value, i);
                i++;
            }

            // The snapshot is consumed here, so the next load rebuilds from live unit states
            // unless TakeSnapshot or ApplySnapshot stores a new one.
            save = null;
        }
        else
        {
            // Without a snapshot, an item goes into the visible list when its defByStateNum entry
            // for the unit's current state is true. Because each match is added to the front, the
            // list ends up in the reverse of the visualizers' order.
            foreach (UnitVisualizer viz in visualizers)
            {
                if (!(viz is InterfaceState_Visualizer))
                    continue;
                if (!LogicalUnitProcessor.Instance.units.ContainsKey(viz.UnitName))
                    continue;

                InterfaceState_Visualizer vis = viz as InterfaceState_Visualizer;
                if (vis.defByStateNum[LogicalUnitProcessor.Instance.units[viz.UnitName].currentStateNum])
                    invObjs.AddFirst(vis);
            }

            LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
            int i = 0;
            for (; node != null; node = node.Next)
            {
                SetInvObj(node.Value, i);
                i++;
            }
        }
    }

    /// <summary>
    /// The slot number the pending snapshot stored for the item, 0 when it stored none.
    /// </summary>
    private static int SavedSlot(UnitVisualizer viz)
    {
        // The lookup order is left, then right, then visible. A failed TryGetValue writes 0 to its
        // out argument, so an item found in none of the three keeps the value 0. For example, a
        // key stored only in invRBVisSlots with value 5 fails the first lookup and then returns 5
        // from the second.
        int slot = 0;
        InterfaceState_Visualizer vis = viz as InterfaceState_Visualizer;
        if (vis != null && !save.invLBVisSlots.TryGetValue(vis.UniqueKey, out slot) &&
            !save.invRBVisSlots.TryGetValue(vis.UniqueKey, out slot))
            save.invVisSlots.TryGetValue(vis.UniqueKey, out slot);
        return slot;
    }

    /// <summary>
    /// Hover is tied to interfaceLock alone, the same node Awake passes to GrabInput.
    /// </summary>
    public HLMNodeBase[] GetHoverLockNodes()
    {
        return new HLMNodeBase[] { interfaceLock };
    }

    public override string ToString()
    {
        return "interface_main";
    }

    /// <summary>
    /// Default IDs that are compared with the result of ButtonBase.TryHit and passed to
    /// ButtonBase.GetButtonByID.
    /// </summary>
    public int bShowHideID = 6;
    public int bScrollLeftID = 2;
    public int bScrollRightID = 1;
    public int bMapID = 3;
    public int bMenuID = 4;
    public int bHintID = 7;
    public int bNavID = 5;
    public int bSkipID = 8;
    public int bCloseUpBackID = 9;

    /// <summary>
    /// takenObjOffset and the other tuning values are public and can be set per scene object in the
    /// Inspector.
    /// </summary>
    public float takenObjOffset = 0.5f;
    public float iSpyHopEffectZOffset = 0.05f;

    [HideInInspector]
    public int curTargetIndex;
    [HideInInspector]
    public int curResIndex;
    [HideInInspector]
    public int resShift;

    [HideInInspector]
    public bool cameraIsOrtho;
    [HideInInspector]
    public float cameraFov;
    [HideInInspector]
    public Vector3 cameraPos;
    [HideInInspector]
    public Vector3 cameraRot;
    [HideInInspector]
    public float cameraFarPlane;
    [HideInInspector]
    public float cameraNearPlane;

    /// <summary>
    /// Opaque handles created in Awake. Every tween, scale and move call passes them, so OnDisable
    /// can stop all of that work at once by destroying the contexts.
    /// </summary>
    public object fadeContext;
    public object tweenContext;


    #region Internal data

    /// <summary>
    /// Has no default value, unlike the other button IDs. It is also used by the hint button as the
    /// screen anchor for the hint.
    /// </summary>
    public int bBackID;

    public Vector2 leftBufferPosition;
    public Vector2 rightBufferPosition;
    /// <summary>
    /// The world positions of slot 0 and of slot nOfSlots-1. InitSlotPositions derives the spacing
    /// between slots from these two marks.
    /// </summary>
    public Transform leftSlotMark;
    public Transform rightSlotMark;

    /// <summary>
    /// InitSlotPositions divides by nOfSlots-1, so this needs to be at least 2.
    /// </summary>
    public int nOfSlots;

    /// <summary>
    /// zeroSlotGlPos is slot 0's position while the panel is at rest. sinAxL and cosAxL are the y
    /// and x parts of the step from one slot to the next.
    /// </summary>
    private Vector2 zeroSlotGlPos;
    private float sinAxL;
    private float cosAxL;

    /// <summary>
    /// The scene whose closeup flag, back navigation and colliders drive activation. Callers assign
    /// it; this class only reads it.
    /// </summary>
    [HideInInspector]
    public GameScene currentScene;

    // HLM related data
    public HLMNodeBase interfaceLock;
    /// <summary>
    /// Counts running visualizer state changes. When it unlocks, OnNodeEvent clears dead slots and
    /// compacts the inventory.
    /// </summary>
    public HLMNodeBase inventoryLock;
    /// <summary>
    /// Refuses scene activation and going back while locked. Together with gameEventsLock it also
    /// gates the menu and hint buttons.
    /// </summary>
    public HLMNodeBase sceneLock;
    private HLMNodeBase gameEventsLock;

    /// <summary>
    /// The visible slots, where the list index equals the slot number. A null entry is an empty
    /// slot left behind by extraction, and it stays until CompressInventory removes it.
    /// </summary>
    private LinkedList<InterfaceState_Visualizer> invObjs =
        new LinkedList<InterfaceState_Visualizer>();
    /// <summary>
    /// Items scrolled off the left. Last is the item next to slot 0 and gets slot -1.
    /// </summary>
    private LinkedList<InterfaceState_Visualizer> invObjsLeft =
        new LinkedList<InterfaceState_Visualizer>();
    /// <summary>
    /// Items scrolled off the right. First is the item next to the last visible slot.
    /// </summary>
    private LinkedList<InterfaceState_Visualizer> invObjsRight =
        new LinkedList<InterfaceState_Visualizer>();

    /// <summary>
    /// Maps a unit name and a state transition to the visualizers that show it. It is built in
    /// LoadInventory and used by OnLogicalStateChanged.
    /// </summary>
    private UnitVisualizerHelper visHelper;

    /// <summary>
    /// These offsets are added to the panel's rest y. The disable shift is used for State.Disabled,
    /// and the hide shift for Hidden and for the inventory panel in ISpy.
    /// </summary>
    public float inventoryDisableYShift;
    public float inventoryHideYShift;
    public float ispyDisableYShift;

    public Transform inventoryPanelTr;
    public Transform ispyPanelTr;
    public float ispyVertShift;

    public Color ispyNotReahableColor;
    public Color ispyReachableColor;

    /// <summary>
    /// Rest local positions, captured in InitializeInterface before the panels are moved to their
    /// disabled offsets.
    /// </summary>
    private Vector3 ispyPanelPos;
    private Vector3 inventoryPanelPos;
    private uint inventoryPanelTweenID;
    private uint ispyPanelTweenID;

    public GameObject ISpyHopEffectPrefab;
    public GameObject ISpyPuffEffectPrefab;
    public GameObject ISpyTextMeshPrefab;
    public GameObject HintEffectPrefab;

    public StringID hideInterfaceTooltip;
    public StringID showInterfaceTooltip;

    /// <summary>
    /// Pools for effects and text meshes. Items are taken with GetObject and a config, and returned
    /// with FlushSelf.
    /// </summary>
    private PrefabComponentCollector<ISpyHopEffect>.Collector iSpyHopEffectStack;
    private PrefabComponentCollector<ISpyPuffEffect>.Collector iSpyPuffEffectStack;
    private PrefabComponentCollector<HintEffect>.Collector hintEffectStack;
    private ISpyTextMeshCollector.Collector iSpyTextMeshStack;

    private PrefabCollectorConfig iSpyHopEffectConfig;
    private PrefabCollectorConfig iSpyPuffEffectConfig;
    private PrefabCollectorConfig iSpyTextMeshConfig;
    private PrefabCollectorConfig hintEffectConfig;

    /// <summary>
    /// Both collections hold the same controllers. The dictionary finds a word's target for the hop
    /// effect, and the list fixes the layout order. SetStringList and DisableISpyPanel clear both
    /// together.
    /// </summary>
    private Dictionary<StringID, ISpyTextMeshCollector.Controller> iSpyStringById =
        new Dictionary<StringID, ISpyTextMeshCollector.Controller>();
    private List<ISpyTextMeshCollector.Controller> iSpyStringByOrder =
        new List<ISpyTextMeshCollector.Controller>();

    /// <summary>
    /// UpdateIspyStringsPositions fills columns of this many rows one column at a time. It must not
    /// be 0, since it is used as a divisor.
    /// </summary>
    public int iSpyTextRows = 3;

    public float iSpyMaxPanelLength = 1.2f;
    public float iSpyMaxPanelHeight = 0.2f;
    public float iSpyStringZShift = -0.05f;
    public float iSpyCounterYShift = 0.135f;

    private ISpyTextMeshCollector.Controller iSpyCounterString;
    /// <summary>
    /// Incremented for each hop effect started and decremented when that effect fully completes.
    /// GetActiveStringAnimations exposes it so callers can wait for the effects to finish.
    /// </summary>
    private int activeISpyStringAnimCount;
    /// <summary>
    /// Only one completion callback is kept. A second emission before the first finishes replaces
    /// it, and the callback runs when the next hop completes.
    /// </summary>
    private System.Action animCompleteCallback;

    /// <summary>
    /// Items that SyncGui should animate on its next pass. An item is taken out of the set once its
    /// move starts.
    /// </summary>
    private HashSet<InterfaceState_Visualizer> visMovePending =
        new HashSet<InterfaceState_Visualizer>();
    /// <summary>
    /// The subset of pending items that arrive from outside the panel. They move under the
    /// interface root toward fixed slot positions rather than the panel's moving ones.
    /// </summary>
    private HashSet<InterfaceState_Visualizer> visMoveGlobal =
        new HashSet<InterfaceState_Visualizer>();

    /// <summary>
    /// Distance from a slot's position within which a pointer counts as over that slot's item, for
    /// both hover and drag pickup.
    /// </summary>
    public float interfaceIconRadius = 0.1f;

    public float dragEnableRadius = 0.05f;

    public float takenObjectGlobalZShift = 0.65f;

    /// <summary>
    /// While this is above zero, hovering does not bring the inventory panel up, the back glow
    /// stays off, and the bottom auto-hide timer is frozen.
    /// </summary>
    public int InvPanelLocksNum;

    #endregion

    #region OnClicks

    public enum ISpyObjectState
    {
        NotReachable,
        Reachable,
        Collected,
        Pending,
    }

    /// <summary>
    /// The visible slot under the pointer at the last hover, or -1 for none. It is used to scale
    /// the previous item back down.
    /// </summary>
    private int lastHoverSlot = -1;
    /// <summary>
    /// The item being dragged out of the inventory. While it is set, OnHoverIn does nothing, and
    /// OnInputEvent treats a non-null object as this item being dropped.
    /// </summary>
    private InterfaceState_Visualizer currentVis;

    /// <summary>
    /// While true, the top row shows the skip button in place of the nav button.
    /// </summary>
    private bool skipButtonActive;
    private GameBase skipButtonTarget;

    #endregion

    #region States

    /// <summary>
    /// Asking for a NoLock value tweens the panels the same way as Hidden or Regular, but does not
    /// lock interfaceLock during the tween.
    /// </summary>
    public enum State
    {
        Disabled,
        Hidden,
        Lite,
        Regular,
        ISpy,
        HiddenNoLock,
        RegularNoLock,
    };

    public enum TopState
    {
        Disabled,
        Hidden,
        Regular,
    };

    #endregion

    #region Inventory Manipulation Helper Functions

    /// <summary>
    /// Seconds left before the panel hides itself. Any value at or below -1000 means the timer is
    /// off, and -2000 is the value written to turn it off.
    /// </summary>
    private float autoHideTimeLeft = 10.0f;
    private float autoHideTopTimeLeft = 10.0f;
    /// <summary>
    /// Virtual-coordinate thresholds and half-widths loaded in CalculateInterfaceZones. The names
    /// beginning with hp and hm are the positive and negative halves of a zone's width.
    /// </summary>
    private float vIRZone, vIAZone, vBAZone;
    private float hpIZone, hmIZone, hpBZone, hmBZone;
    private float vTAZone;

    /// <summary>
    /// The bottom-left corner of the interface camera's view in world units: the camera position
    /// minus the half extents.
    /// </summary>
    private Vector2 iShift
    {
        // ReSharper disable once ConvertPropertyToExpressionBody
        get { return (Vector2)InterfaceCamera.Instance.transform.position - new Vector2(iSizeX_2, iSizeY_2); }
    }

    /// <summary>
    /// Half the view width, which is the half height times the screen aspect. Example: an
    /// orthographic size of 5 at aspect 1.6 gives 8, so iSizeX is 16.
    /// </summary>
    private float iSizeX_2
    {
        // ReSharper disable once ConvertPropertyToExpressionBody
        get { return iSizeY_2 * ScreenConfig.screenAspect; }
    }

    private float iSizeX
    {
        // ReSharper disable once ConvertPropertyToExpressionBody
        get { return iSizeY * ScreenConfig.screenAspect; }
    }

    private float iSizeY_2
    {
        get { return InterfaceCamera.Instance.Cam.orthographicSize; }

    }

    private float iSizeY
    {
        get { return InterfaceCamera.Instance.Cam.orthographicSize * 2.0f; }
    }

    #region InterfaceAPI

    /// <summary>
    /// Example: marks at (0,0) and (4,0) with nOfSlots = 5 give a step of 1 and phi = 0, so cosAxL
    /// = 1 and sinAxL = 0, and slot 3 sits at (3,0). The slot-0 mark is then parented to the panel,
    /// so it follows the panel's tweens while zeroSlotGlPos keeps the rest position.
    /// </summary>
    public void InitSlotPositions()
    {
        zeroSlotGlPos = leftSlotMark.position;

        Vector2 rightSlotGlPos = rightSlotMark.position;
        float step = (rightSlotGlPos - zeroSlotGlPos).magnitude / (nOfSlots - 1);
        float phi = Mathf.Atan2(rightSlotGlPos.y - zeroSlotGlPos.y,
                                rightSlotGlPos.x - zeroSlotGlPos.x);
        sinAxL = Mathf.Sin(phi) * step;
        cosAxL = Mathf.Cos(phi) * step;

        leftSlotMark.parent = inventoryPanelTr;
    }

    /// <summary>
    /// Uses the cached rest position, so the result ignores where the panel is right now. Negative
    /// numbers extend leftward along the same line.
    /// </summary>
    public Vector2 GetSlotPos(int number)
    {
        return new Vector2(zeroSlotGlPos.x + cosAxL * number,
                           zeroSlotGlPos.y + sinAxL * number);
    }

    /// <summary>
    /// Reads the slot-0 mark's live position, so the result follows the panel while it slides in or
    /// out.
    /// </summary>
    public Vector2 GetCurrentSlotPos(int number)
    {
        Vector2 curZeroSlotGlPos = leftSlotMark.position;
        return new Vector2(curZeroSlotGlPos.x + cosAxL * number,
                           curZeroSlotGlPos.y + sinAxL * number);
    }

    public State curState
    {
        get;
        private set;
    }

    /// <summary>
    /// Write-only. Every assignment runs SyncGui, which also moves any pending items even when the
    /// state itself does not change.
    /// </summary>
    public State pendState
    {
        set { SyncGui(value); }
    }

    public TopState curTopState
    {
        get;
        private set;
    }

    /// <summary>
    /// Assigning the current value is ignored. Disabled and Hidden switch the top auto-hide timer
    /// off, and Regular restarts it at interfaceAutoHideDelay.
    /// </summary>
    public TopState pendTopState
    {
        set
        {
            if (value == curTopState)
                return;

            curTopState = value;
            switch (value)
            {
                case TopState.Disabled:
                    SyncGui_SetTopButtonsState(false, true);
                    autoHideTopTimeLeft = -2000.0f;
                    break;
                case TopState.Hidden:
                    SyncGui_SetTopButtonsState(false, false);
                    autoHideTopTimeLeft = -2000.0f;
                    break;
                case TopState.Regular:
                default:
                    SyncGui_SetTopButtonsState(true, false);
                    autoHideTopTimeLeft = GameConfig.Instance.interfaceAutoHideDelay;
                    break;
            }
        }
    }

    public static void InvokeReInitializeInterface()
    {
        if (Instance == null) return;
        Instance.ReInitializeInterface();
    }

    /// <summary>
    /// Buttons re-read their positions. The zones are recalculated because hpBZone depends on the
    /// nearest aspect index.
    /// </summary>
    public void ReInitializeInterface()
    {
        foreach (ButtonBase bb in ButtonBase.Instances)
        {
            if (bb is SimpleButton)
                ((SimpleButton)bb).ReInitPos(false);
            else if (bb is SkipButton)
                ((SkipButton)bb).ReInitPos(false);
        }

        CalculateInterfaceZones();
    }

    /// <summary>
    /// InitSlotPositions runs before the panels are shifted, so zeroSlotGlPos records the shown
    /// position. curState is set directly instead of through SyncGui, so the panels jump to their
    /// disabled offsets without a tween.
    /// </summary>
    private void InitializeInterface()
    {
        InitSlotPositions();

        curState = State.Disabled;

        inventoryPanelPos = inventoryPanelTr.localPosition;
        ispyPanelPos = ispyPanelTr.localPosition;
        inventoryPanelTr.localPosition = new Vector3(
            inventoryPanelPos.x,
            inventoryPanelPos.y + inventoryDisableYShift,
            inventoryPanelPos.z);
        ispyPanelTr.localPosition = new Vector3(
            ispyPanelPos.x,
            ispyPanelPos.y + ispyDisableYShift,
            ispyPanelPos.z);

        iSpyHopEffectStack = new PrefabComponentCollector<ISpyHopEffect>.Collector();
        iSpyTextMeshStack = new ISpyTextMeshCollector.Collector();
        iSpyPuffEffectStack = new PrefabComponentCollector<ISpyPuffEffect>.Collector();
        hintEffectStack = new PrefabComponentCollector<HintEffect>.Collector();

        iSpyHopEffectConfig = new PrefabCollectorConfig(ISpyHopEffectPrefab, transform);
        iSpyPuffEffectConfig = new PrefabCollectorConfig(ISpyPuffEffectPrefab, transform);
        hintEffectConfig = new PrefabCollectorConfig(HintEffectPrefab, transform);
        iSpyTextMeshConfig = new PrefabCollectorConfig(ISpyTextMeshPrefab, transform);
    }

    /// <summary>
    /// Only the show/hide button has tooltips: "hide" while the panel is Regular, "show" otherwise.
    /// Every other ID gets StringID.Create(0, 0).
    /// </summary>
    public StringID GetTooltipForButton(int buttonId)
    {
        if (buttonId == bShowHideID)
        {
            if (curState == State.Regular)
                return hideInterfaceTooltip;
            else 
            
                return showInterfaceTooltip;
        }
        else return StringID.Create(0, 0);
    }

    #endregion

    #region Inventory Operations
    /// <summary>
    /// Makes sure invObjs has an empty slot. If a null entry already exists anywhere in it, nothing
    /// changes. Otherwise a null is put at the front, the visible items are marked to move, and
    /// items beyond nOfSlots are pushed to the front of invObjsRight. Example: nOfSlots = 3 and [A,
    /// B, C] become [null, A, B], with C first on the right. Because C was already marked, SyncGui
    /// slides it to slot 3.
    /// </summary>
    private void ExpandInventory()
    {
        if (invObjs.Count == 0)
            invObjs.AddFirst((InterfaceState_Visualizer)null);
        else
        {
            bool found = false;
            for (LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
                 node != null;
                 node = node.Next)
                if (node.Value == null)
                {
                    found = true;
                    break;
                }
            if (!found)
                invObjs.AddFirst((InterfaceState_Visualizer)null);
            else return;
        }

        int i = 0;
        for (LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
             node != null && i <= invObjs.Count - 1;
             node = node.Next, i++)
            if ((node.Value != null) && (i >= 0))
                visMovePending.Add(node.Value);

        while (invObjs.Count > nOfSlots)
        {
            LinkedListNode<InterfaceState_Visualizer> node = invObjs.Last;
            invObjs.RemoveLast();
            invObjsRight.AddFirst(node);
        }
        SyncGui();
    }

    /// <summary>
    /// Removes every null from invObjs. Only items after the first removed null are marked to move.
    /// diff then counts free slots, which are filled first from the right list and then from the
    /// left. Example: nOfSlots = 4, [A, null, B] and right [C, D]: diff is 4-3+1 = 2, so C and D
    /// move in, giving [A, B, C, D].
    /// </summary>
    private void CompressInventory()
    {
        if (invObjs.Count == 0) return;
        int diff = nOfSlots - invObjs.Count;
        bool shiftApplied = false;

        LinkedListNode<InterfaceState_Visualizer> node = invObjs.First, nextNode = invObjs.First;
        for (; node != null; node = nextNode)
        {
            nextNode = node.Next;
            if (node.Value == null)
            {
                shiftApplied = true;
                invObjs.Remove(node);
                diff++;
            }
            else
                if ((node.Value != null) && shiftApplied)
                    visMovePending.Add(node.Value);
        }

        for (; diff > 0 && invObjsRight.Count > 0; diff--)
        {
            LinkedListNode<InterfaceState_Visualizer> _node = invObjsRight.First;
            invObjsRight.RemoveFirst();
            invObjs.AddLast(_node);
            visMovePending.Add(_node.Value);
        }
        // Pulling from the left shifts every visible item one slot to the right, so they are all
        // marked before the loop below.
        if (diff > 0 && invObjsLeft.Count > 0)
        {
            for (node = invObjs.First; node != null; node = node.Next)
                if (node.Value != null)
                    visMovePending.Add(node.Value);

            for (; diff > 0 && invObjsLeft.Count > 0; diff--)
            {
                LinkedListNode<InterfaceState_Visualizer> _node = invObjsLeft.Last;
                invObjsLeft.RemoveLast();
                invObjs.AddFirst(_node);
                visMovePending.Add(_node.Value);
            }
        }
        SyncGui();
    }

    /// <summary>
    /// Marks every left-side item for animation on the next SyncGui.
    /// </summary>
    private void TouchLeftBorderObjects()
    {
        for (LinkedListNode<InterfaceState_Visualizer> node = invObjsLeft.First;
             node != null;
             node = node.Next)
            visMovePending.Add(node.Value);
    }

    /// <summary>
    /// Marks every right-side item for animation on the next SyncGui.
    /// </summary>
    private void TouchRightBorderObjects()
    {
        for (LinkedListNode<InterfaceState_Visualizer> node = invObjsRight.First;
             node != null;
             node = node.Next)
            visMovePending.Add(node.Value);
    }
    #endregion

    #region Interface Controls
    /// <summary>
    /// Pairs with the RefObject calls in SyncGui. The camera reference is kept while the panel ends
    /// in a shown state (Lite or Regular) and released otherwise. The panel transform is unlocked
    /// in both cases.
    /// </summary>
    private void InventoryPanel_TweenCompleteCallback(uint id)
    {
        if ((curState != State.Lite) && (curState != State.Regular))
            InterfaceCamera.Instance.UnrefObject(inventoryPanelTweenID);

        interfaceLock.UnlockObject(inventoryPanelTr);
    }

    /// <summary>
    /// As with the inventory panel, the reference is kept only while the state is ISpy.
    /// </summary>
    private void ISpyPanel_TweenCompleteCallback(uint id)
    {
        if (curState != State.ISpy)
            InterfaceCamera.Instance.UnrefObject(ispyPanelTweenID);

        interfaceLock.UnlockObject(ispyPanelTr);
    }

    /// <summary>
    /// Per-frame tween step that writes the tweened value into the panel's local y. The x and z
    /// values are left as they are.
    /// </summary>
    private bool OnMoveTick_InventoryPanel(uint id, float val)
    {
        Vector3 newPos = inventoryPanelTr.localPosition;
        newPos.y = val;
        inventoryPanelTr.localPosition = newPos;
        return false;
    }

    private bool OnMoveTick_ISpyPanel(uint id, float val)
    {
        Vector3 newPos = ispyPanelTr.localPosition;
        newPos.y = val;
        ispyPanelTr.localPosition = newPos;
        return false;
    }

    /// <summary>
    /// Resets a pooled text object's local transform to identity.
    /// </summary>
    private void OnTextFlush(int index, Transform objTr)
    {
        objTr.localPosition = Vector3.zero;
        objTr.localEulerAngles = Vector3.zero;
        objTr.localScale = Vector3.one;
    }

    /// <summary>
    /// When allButtons is false, the back and show/hide buttons stay enabled whatever the state is.
    /// The scroll buttons always follow the state.
    /// </summary>
    private void SyncGui_SetBottomButtonsState(bool state, bool allButtons)
    {
        ButtonBase.GetButtonByID(bBackID).SetState(allButtons ? state : true);
        ButtonBase.GetButtonByID(bShowHideID).SetState(allButtons ? state : true);
        ButtonBase.GetButtonByID(bScrollLeftID).SetState(state);
        ButtonBase.GetButtonByID(bScrollRightID).SetState(state);
    }

    /// <summary>
    /// The skip button changes only when it is active, when it is being hidden, or when allButtons
    /// is true. The nav button changes only outside advanced mode, and only when skip is inactive,
    /// it is being hidden, or allButtons is true. As a result, showing the row with skip active
    /// brings up skip and not nav.
    /// </summary>
    private void SyncGui_SetTopButtonsState(bool state, bool allButtons)
    {
        ButtonBase.GetButtonByID(bMenuID).SetState(state);
        ButtonBase.GetButtonByID(bMapID).SetState(state);
        ButtonBase.GetButtonByID(bHintID).SetState(state);

        if (skipButtonActive || !state || allButtons)
            ButtonBase.GetButtonByID(bSkipID).SetState(state);

        if ((GameConfig.Instance != null) && !GameConfig.Instance.configParams.advancedMode)
            if (!skipButtonActive || !state || allButtons)
                ButtonBase.GetButtonByID(bNavID).SetState(state);
    }

    /// <summary>
    /// Used for Hidden and ISpy. State.Disabled calls the overload directly with
    /// inventoryDisableYShift instead.
    /// </summary>
    private void SyncGui_SetInventoryPanelState(bool state, bool useLock = true)
    {
        SyncGui_SetInventoryPanelState(state, inventoryHideYShift, useLock);
    }

    /// <summary>
    /// Tweens from the current y to either the rest y or the rest y plus pos, over
    /// buttonsShowHideTime. With useLock, the panel stays locked until
    /// InventoryPanel_TweenCompleteCallback unlocks it. Without it, the panel is unlocked at once.
    /// </summary>
    private void SyncGui_SetInventoryPanelState(bool state, float pos, bool useLock = true)
    {
        SimpleTweener.Instance.Tween(
            inventoryPanelTweenID,
            inventoryPanelTr.localPosition.y,
            state ? inventoryPanelPos.y :
                    inventoryPanelPos.y + pos,
            GameConfig.Instance.buttonsShowHideTime,
            true, false, InventoryPanel_TweenCompleteCallback,
            OnMoveTick_InventoryPanel, false, false, tweenContext);

        if (useLock)
            interfaceLock.LockObject(inventoryPanelTr);
        else
            interfaceLock.UnlockObject(inventoryPanelTr);
    }

    /// <summary>
    /// Same pattern as the inventory panel, except that the hidden offset is always
    /// ispyDisableYShift.
    /// </summary>
    private void SyncGui_SetISpyPanelState(bool state, bool useLock = true)
    {
        SimpleTweener.Instance.Tween(
            ispyPanelTweenID,
            ispyPanelTr.localPosition.y,
            state ? ispyPanelPos.y :
                    ispyPanelPos.y + ispyDisableYShift,
            GameConfig.Instance.buttonsShowHideTime,
            true, false, ISpyPanel_TweenCompleteCallback,
            OnMoveTick_ISpyPanel, false, false, tweenContext);

        if (useLock)
            interfaceLock.LockObject(ispyPanelTr);
        else
            interfaceLock.UnlockObject(ispyPanelTr);
    }

    /// <summary>
    /// After the move finishes, the item is reparented to the panel and snapped to the slot's live
    /// position, so from then on it moves with the panel.
    /// </summary>
    private void SyncGui_OnInvObjMoveComplete(
        InterfaceState_Visualizer vis, int slotPos)
    {
        vis.SetParent(inventoryPanelTr);
        vis.SetPosOnBack();
        vis.SetGlobalPos(GetCurrentSlotPos(slotPos), tweenContext);
    }

    /// <summary>
    /// Items that are not pending are left untouched. Items arriving globally are taken under the
    /// interface root and sent to the fixed slot position. Items already in the panel are sent to
    /// the slot's current position. inventoryLock is handed to the move.
    /// </summary>
    private void SyncGui_MoveInvObj(InterfaceState_Visualizer vis, int slotNum)
    {
        if (visMovePending.Contains(vis))
        {
            visMovePending.Remove(vis);

            bool globalShift = visMoveGlobal.Contains(vis);
            Vector2 targetPos;
            if (globalShift)
            {
                visMoveGlobal.Remove(vis);
                vis.SetParent(transform);
                targetPos = GetSlotPos(slotNum);
            }
            else
                targetPos = GetCurrentSlotPos(slotNum);

            vis.MoveToPos(
                targetPos,
                GameConfig.Instance.inventoryObjMoveTime,
                SyncGui_OnInvObjMoveComplete, slotNum, inventoryLock, tweenContext);
        }
    }

    /// <summary>
    /// Places the item at once, with no animation and no pending bookkeeping. LoadInventory uses it
    /// to lay out a freshly loaded inventory.
    /// </summary>
    private void SetInvObj(InterfaceState_Visualizer vis, int slotNum)
    {
        vis.SetParent(inventoryPanelTr);
        vis.SetPosOnBack();
        vis.SetGlobalPos(GetCurrentSlotPos(slotNum), tweenContext);
    }

    private void SyncGui()
    {
        SyncGui(curState);
    }

    /// <summary>
    /// The panels are re-tweened only on a real state change, and each change takes a camera
    /// reference for both panel tween IDs. After that, every pending item in all three lists is
    /// moved, using the same numbering as LoadInventory.
    /// </summary>
    private void SyncGui(State newState)
    {
        if (newState != curState)
        {
            bool useLock = true;
            InterfaceCamera.Instance.RefObject(inventoryPanelTweenID);
            InterfaceCamera.Instance.RefObject(ispyPanelTweenID);
            switch (newState)
            {
                case State.Disabled:
                    pendTopState = TopState.Disabled;
                    SyncGui_SetBottomButtonsState(false, true);
                    SyncGui_SetInventoryPanelState(false, inventoryDisableYShift, true);
                    SyncGui_SetISpyPanelState(false, true);
                    autoHideTimeLeft = -2000.0f;
                    break;
                case State.Hidden:
                case State.HiddenNoLock:
                    // Already hidden, so there is no tween. curState is still overwritten with
                    // newState after the switch.
                    if (curState == State.Hidden) break;
                    SyncGui_SetBottomButtonsState(false, false);
                    // Only the plain Hidden request locks interfaceLock.
                    useLock = (newState == State.Hidden);
                    newState = State.Hidden;
                    SyncGui_SetInventoryPanelState(false, useLock);
                    SyncGui_SetISpyPanelState(false, useLock);
                    autoHideTimeLeft = -2000.0f;
                    break;
                case State.Lite:
                    SyncGui_SetBottomButtonsState(false, false);
                    SyncGui_SetInventoryPanelState(true, true);
                    SyncGui_SetISpyPanelState(false, true);
                    autoHideTimeLeft = -2000.0f;
                    break;
                case State.Regular:
                case State.RegularNoLock:
                    if (curState == State.Regular) break;
                    SyncGui_SetBottomButtonsState(true, false);
                    useLock = (newState == State.Regular);
                    newState = State.Regular;
                    SyncGui_SetInventoryPanelState(true, useLock);
                    SyncGui_SetISpyPanelState(false, useLock);
                    autoHideTimeLeft = GameConfig.Instance.interfaceAutoHideDelay;
                    break;
                case State.ISpy:
                    SyncGui_SetBottomButtonsState(true, false);
                    SyncGui_SetInventoryPanelState(false, true);
                    SyncGui_SetISpyPanelState(true, true);
                    autoHideTimeLeft = -2000.0f;
                    break;
            }
            curState = newState;
        }

        LinkedListNode<InterfaceState_Visualizer> node = invObjsLeft.Last;
        int i = -1;
        for (; node != null; node = node.Previous)
        {
            SyncGui_MoveInvObj(node.Value, i);
            i--;
        }

        node = invObjs.First;
        i = 0;
        for (; node != null; node = node.Next)
        {
            SyncGui_MoveInvObj(node.Value, i);
            i++;
        }

        node = invObjsRight.First;
        for (; node != null; node = node.Next)
        {
            SyncGui_MoveInvObj(node.Value, i);
            i++;
        }
    }

    /// <summary>
    /// Walks from the head of the list. It returns null both for an index outside the visible list
    /// and for an empty slot.
    /// </summary>
    public InterfaceState_Visualizer GetObject(int slotIndex)
    {
        InterfaceState_Visualizer ret = null;
        if ((slotIndex >= 0) && (slotIndex < invObjs.Count))
        {
            LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
            for (int i = 0; i < slotIndex; i++)
                node = node.Next;
            ret = node.Value;
        }
        return ret;
    }

    public bool FindVisObjInInventory(InterfaceState_Visualizer visObj)
    {
        if ((invObjsLeft.Find(visObj) != null) ||
            (invObjsRight.Find(visObj) != null) ||
            (invObjs.Find(visObj) != null))
            return true;
        return false;
    }

    /// <summary>
    /// Removes an item without animation or SyncGui. An item on either side list is unlinked, so
    /// that list gets shorter. An item in the visible list leaves a null in its slot, so the other
    /// items keep their positions.
    /// </summary>
    public void SilentExtractObject(InterfaceState_Visualizer visObj)
    {
        visObj.SetParent(transform);
        visMovePending.Remove(visObj);
        if (invObjsLeft.Remove(visObj)) return;
        if (invObjsRight.Remove(visObj)) return;
        LinkedListNode<InterfaceState_Visualizer> vizObjNode = invObjs.Find(visObj);
        if (vizObjNode != null) vizObjNode.Value = null;
    }

    /// <summary>
    /// Leaves a null in the slot so the other items stay put until a compress. The item is
    /// reparented under the interface root and dropped from both pending sets. It is then scaled up
    /// for dragging, after the previously hovered item, if that was a different slot, has been
    /// scaled back down.
    /// </summary>
    public InterfaceState_Visualizer ExtractObject(int slotIndex)
    {
        InterfaceState_Visualizer ret = null;
        if ((slotIndex >= 0) && (slotIndex < invObjs.Count))
        {
            LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
            for (int i = 0; i < slotIndex; i++)
                node = node.Next;
            ret = node.Value;
            node.Value = null;
        }

        if (ret != null)
        {
            ret.SetParent(transform);
            visMovePending.Remove(ret);
            visMoveGlobal.Remove(ret);

            if (lastHoverSlot != slotIndex && lastHoverSlot > -1)
            {
                InterfaceState_Visualizer sel_obj = GetObject(lastHoverSlot);
                if (sel_obj != null)
                    sel_obj.ScaleDown(tweenContext);
            }

            ret.ScaleUp(tweenContext);
        }

        return ret;
    }

    /// <summary>
    /// Only the first nOfSlots entries are searched. Passing null finds the first empty slot, which
    /// is how InsertObject uses it.
    /// </summary>
    public int FindSlot(InterfaceState_Visualizer vizObj)
    {
        int i = 0;
        int n = Mathf.Min(nOfSlots, invObjs.Count);
        for (LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
             node != null && i < n;
             node = node.Next, i++)
            if (node.Value == vizObj)
                return i;
        return -1;
    }

    public int FindSlot(string unitName)
    {
        int i = 0;
        int n = Mathf.Min(nOfSlots, invObjs.Count);
        for (LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
             node != null && i < n;
             node = node.Next, i++)
            if (node.Value != null && node.Value.UnitName == unitName)
                return i;
        return -1;
    }

    /// <summary>
    /// Example: [A, null, B] puts the item in slot 1. With no empty slot, ExpandInventory adds a
    /// null at the front, so the item lands in slot 0. The item is marked both pending and global,
    /// so SyncGui animates it from its current world position. A Hidden panel is switched to Lite
    /// so the arrival can be seen.
    /// </summary>
    public void InsertObject(InterfaceState_Visualizer vizObj)
    {
        int free = FindSlot((InterfaceState_Visualizer)null);

        if (free < 0)
        {
            ExpandInventory();
            free = 0;
        }

        int i = 0;
        LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
        for (; node != null && i < free; node = node.Next, i++) ;

        node.Value = vizObj;
        visMovePending.Add(vizObj);
        vizObj.SetParent(transform);
        visMoveGlobal.Add(vizObj);
        if (curState == State.Hidden)
            pendState = State.Lite;
        vizObj.ScaleDown(tweenContext, GameConfig.Instance.inventoryObjMoveTime);
        SyncGui();
    }

    #endregion

    /// <summary>
    /// Needs items waiting on the right. The first visible item goes to the end of the left list,
    /// and the first right item joins the end of the visible list. Example: [A, B, C] with right
    /// [D] becomes left [A], visible [B, C, D]. A is marked and animates to slot -1. Returning
    /// false means the click makes no sound.
    /// </summary>
    public bool InventoryScrollLeft()
    {
        if (invObjsRight.Count == 0)
            return false;

        if (invObjsRight.Count == 0)
            return false;

        LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
        invObjs.RemoveFirst();
        invObjsLeft.AddLast(node);
        visMovePending.Add(node.Value);

        if (invObjsRight.Count > 0)
        {
            LinkedListNode<InterfaceState_Visualizer> _node = invObjsRight.First;
            invObjsRight.RemoveFirst();
            invObjs.AddLast(_node);
        }

        for (node = invObjs.First; node != null; node = node.Next)
            visMovePending.Add(node.Value);

        SyncGui();
        return true;
    }

    /// <summary>
    /// The mirror of InventoryScrollLeft. The last left item enters slot 0, and the last visible
    /// item goes to the front of the right list. Example: left [A], visible [B, C, D] becomes
    /// visible [A, B, C], right [D].
    /// </summary>
    public bool InventoryScrollRight()
    {
        if (invObjsLeft.Count == 0)
            return false;
        
        if (invObjsLeft.Count == 0)
            return false;

        LinkedListNode<InterfaceState_Visualizer> node = invObjsLeft.Last;
        invObjsLeft.RemoveLast();
        invObjs.AddFirst(node);

        LinkedListNode<InterfaceState_Visualizer> _node = invObjs.Last;
        invObjs.RemoveLast();
        invObjsRight.AddFirst(_node);
        visMovePending.Add(_node.Value);

        for (node = invObjs.First; node != null; node = node.Next)
            visMovePending.Add(node.Value);

        SyncGui();
        return true;
    }

    #endregion

    #region InterfaceCallbacks

    /// <summary>
    /// Acts only when inventoryLock unlocks. Visible items whose IsActive is false become empty
    /// slots. A Lite panel, shown only while the items arrived, is hidden without a lock, and then
    /// the gaps are compacted.
    /// </summary>
    public void OnNodeEvent(
        HLMNodeBase hlmNode, HLMNodeBase.NodeEventType eventType, object info)
    {
        if ((eventType != HLMNodeBase.NodeEventType.NodeUnlocked) || (hlmNode != inventoryLock))
            return;

        for (LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
             node != null;
             node = node.Next)
            if ((node.Value != null) && !node.Value.IsActive)
                node.Value = null;

        if (curState == State.Lite)
            pendState = State.HiddenNoLock;
        CompressInventory();
    }

    // it's appropriate that interface initiate only visualizer's state change
    public void OnLogicalStateChanged()
    {
        // Drains every queued record. Instant changes raise the inventoryLock counter and pass
        // DecrLockCounter as the completion callback. Animated changes are queued with the
        // increment and decrement callbacks and then started. TryProcessQueue runs once, after all
        // records have been handled.
        StateChangeRecord rec = LogicalUnitProcessor.Instance.GetNextRecord(this);
        while (rec != null)
        {
            UnitVisualizer[] vizs =
                visHelper.GetVisualizer(rec.unitName, rec.fromState, rec.toState);
            if (vizs != null)
                for (int i = 0; i < vizs.Length; i++)
                {
                    if (vizs[i].CheckInstantState(rec.fromState, rec.toState))
                    {
                        inventoryLock.IncrLockCounter();
                        vizs[i].PerformStateChange(rec.fromState, rec.toState, inventoryLock.DecrLockCounter);
                    }
                    else
                    {
                        vizs[i].QueueStateChange(rec.fromState, rec.toState,
                            inventoryLock.IncrLockCounter, inventoryLock.DecrLockCounter);

                        vizs[i].InitiateStateChange(rec.fromState, rec.toState);
                    }
                }
            rec = LogicalUnitProcessor.Instance.GetNextRecord(this);
        }
        UnitVisualizer.TryProcessQueue();
    }

    /// <summary>
    /// Returns false only when no known button was hit, including a miss that gives -1. A refused
    /// action still returns true, so the click is consumed, but playClickSound is cleared and no
    /// sound plays.
    /// </summary>
    private bool TryPushSomeButton(Vector2 mousePosition)
    {
        int hit = ButtonBase.TryHit(mousePosition, true);
        bool playClickSound = true;

        #region Menu Button (bMenuID) Callback
        if (hit == bMenuID)
        {
            if (!sceneLock.IsLocked && !gameEventsLock.IsLocked)
                ServicePopups.Instance.ShowSettingsPopup(true);
            else
                playClickSound = false;
        }
        #endregion

        #region Inventory Scroll Buttons Callbacks
        else if (hit == bScrollLeftID)
        {
            if (!InventoryScrollLeft())
                playClickSound = false;
        }
        else if (hit == bScrollRightID)
        {
            if (!InventoryScrollRight())
                playClickSound = false;
        }
        #endregion

        #region Hint Button (bHintID) Callback
        else if (hit == bHintID)
        {
            if (!sceneLock.IsLocked && !gameEventsLock.IsLocked)
            {
                // When the hint button is charged, a hint is requested, anchored at the back
                // button's screen point, and the button is re-armed if the current scene has a
                // hint. When it is not charged, a message is shown only if a hint exists on the
                // current scene.
                if (HintButton.Instance.PushEnabled)
                {
                    HintManager.Instance.GetHint(InterfaceCamera.Instance.Cam.WorldToScreenPoint(
                            (Vector3)ButtonBase.GetButtonByID(bBackID).Position));
                    if (HintManager.Instance.CheckHintOnCurScene())
                        HintButton.Instance.Rearm(false);
                }
                else if (HintManager.Instance.CheckHintOnCurScene())
                    InfoPopUp.Instance.Show(GameConfig.Instance.currentSceneHintMessage, null);
                else
                    playClickSound = false;
            }
            else
                playClickSound = false;
        }
        #endregion

        #region Nav Button (bNavID) Callback
        else if (hit == bNavID)
        {
            NavManager.Instance.GlowPortals();
        }
        #endregion

        #region Show/Hide Button Callback
        else if (hit == bShowHideID)
        {
            // Toggles between Regular and Hidden. The top row follows only when the scene has no
            // minigame. The manual delay is written after pendState, which has already set the
            // automatic delay, so the manual value is the one that takes effect.
            if (curState == State.Regular)
            {
                pendState = State.Hidden;
                if ((currentScene == null) || (!currentScene.containsMinigame))
                    pendTopState = TopState.Hidden;
            }
            else if (curState == State.Hidden)
            {
                pendState = State.Regular;
                autoHideTimeLeft = GameConfig.Instance.interfaceManualHideDelay;
                if ((currentScene == null) || (!currentScene.containsMinigame))
                {
                    pendTopState = TopState.Regular;
                    autoHideTopTimeLeft = GameConfig.Instance.interfaceManualHideDelay;
                }
            }
            else
                playClickSound = false;
        }
        #endregion

        #region Skip Button Callback
        else if (hit == bSkipID)
        {
            if (SkipButton.Instance.TrySkip())
                ToolTip.Instance.InitiateHide();
            else
                playClickSound = false;
        }
        #endregion

        #region Back/Back2 (bCloseUpBackID) Button Callback
        else if ((hit == bBackID) || (hit == bCloseUpBackID))
        {
            if (!TryGoBack())
                playClickSound = false;
        }
        #endregion
        else
            return false;

        if ((hit > -1) && playClickSound)
            AudioManager.Instance.Play(GameConfig.Instance.buttonPushSound, null);
        return true;
    }

    /// <summary>
    /// Return codes: 0 means nothing was activated and a dragged activator goes back into the
    /// inventory. 1 means a unit was activated, or a plain click reached a scene object. 2 means a
    /// dragged item clicked an enabled portal. 3 means a closeup drop outside the closeup view went
    /// back.
    /// </summary>
    private int TryActivateSomething(
        InterfaceState_Visualizer activator,
        Vector3 mousePosition, Ray ray)
    {
        bool result = false;
        Ray activatorRay;
        // Raycasts from the closeup camera in a closeup scene and from the scene camera otherwise,
        // each with a different layer mask.
        Camera cam = currentScene != null && currentScene.isCloseup ?
                     CloseupCamera.Instance.Cam : SceneCamera.Instance.Cam;
        activatorRay = cam.ScreenPointToRay(mousePosition);

        if (!sceneLock.IsLocked && !gameEventsLock.IsLocked)
        {
            RaycastHit rh;
            bool hit = Physics.Raycast(activatorRay, out rh, Mathf.Infinity,
                currentScene.isCloseup ? 1 << 10 :
                                         ~((1 << 12) | (1 << 10) | (1 << 2)));
            if (hit)
            {
                Collider col = rh.collider;

                UnitVisualizer viz = currentScene.activeZoneHelper.GetVisualizer(col);

                if (viz != null)
                {
                    string unitName = viz.UnitName;
                    StringsHelper fail_event;
                    string newContext;

                    if (activator != null)
                    {
                        result = LogicalUnitProcessor.Instance.ActivateUnit(
                            unitName, activator.UnitName, out fail_event, -1, out newContext);
                    }
                    else
                    {
                        result = LogicalUnitProcessor.Instance.ActivateUnit(
                            unitName, out fail_event, -1, out newContext);
                    }

                    // A successful activation can still carry a message in fail_event, and it is
                    // shown.
                    if (result)
                    {
                        if (fail_event.IsValid)
                            InfoBar.Instance.Show(fail_event,
                                                  GameConfig.Instance.infoMsgSceneDelay);
                        return 1;
                    }
                    else
                    {
                        // A failure message is shown only when the target has a unit and, if an
                        // item was dropped, the item has one too. Execution then falls through to
                        // put the activator back.
                        if (fail_event.IsValid && (viz.Unit != null))
                            if ((activator != null) ? (activator.Unit != null) : true) 
                                InfoBar.Instance.Show(fail_event,
                                                      GameConfig.Instance.infoMsgSceneDelay);
                    }
                }
                else
                {
                    // Without an item, a hit on any non-unit collider counts as handled, even when
                    // no component is registered for it.
                    if (activator == null)
                    {
                        if (currentScene.gameSceneCompByCollider.ContainsKey(col))
                            currentScene.gameSceneCompByCollider[col].OnClick();
                        return 1;
                    }
                    else
                    if (currentScene.gameSceneCompByCollider.ContainsKey(col))
                    {
                        GameSceneRichComponent gsrc = currentScene.gameSceneCompByCollider[col];
                        if ((gsrc is Portal_Activator) &&
                            ((gsrc as Portal_Activator).PortalEnabled))
                        {
                            gsrc.OnClick();
                            return 2;
                        }
                    }
                }
            }
        }

        // Reached on a miss, a failed activation, or when the locks are held. In a closeup,
        // dropping outside the closeup view goes back instead of returning the item.
        if (activator != null)
        {
            if (currentScene.isCloseup)
                if (TryGoBackCloseup(ray)) return 3;
            InsertObject(activator);
        }
        return 0;
    }

    /// <summary>
    /// Refused while either lock is held or when the scene does not allow going back. On success,
    /// the iSpy panel is closed as well.
    /// </summary>
    private bool TryGoBack()
    {
        if (sceneLock.IsLocked || gameEventsLock.IsLocked)
            return false;
        if (!currentScene.CheckGoBack())
            return false;
        currentScene.GoBack();
        DisableISpyPanel();
        return true;
    }

    public bool CheckGoBackCloseup(Vector3 mousePosition)
    {
        return CheckGoBackCloseup(InterfaceCamera.Instance.Cam.ScreenPointToRay(mousePosition));
    }

    /// <summary>
    /// Converts the ray to normalized interface coordinates and reports true when the point falls
    /// outside the closeup camera's viewport rect. Example: x = 0.05 with a rect xMin of 0.1 is
    /// outside, so the result is true.
    /// </summary>
    private bool CheckGoBackCloseup(Ray ray)
    {
        if ((currentScene != null) && currentScene.isCloseup &&
            !sceneLock.IsLocked)
        {
            Vector2 normPos = GetNormalizedMousePos(ray);
            Rect camRect = CloseupCamera.Instance.Cam.rect;

            if (normPos.x < camRect.xMin || normPos.y < camRect.yMin ||
                normPos.x > camRect.xMax || normPos.y > camRect.yMax)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Goes back only when the pointer is outside the closeup view and the scene allows it. It
    /// returns whether the scene allowed it.
    /// </summary>
    private bool TryGoBackCloseup(Ray ray)
    {
        if (currentScene == null || sceneLock.IsLocked || gameEventsLock.IsLocked) return false;
        if (CheckGoBackCloseup(ray))
        {
            bool goBackResult = currentScene.CheckGoBack();
            if (goBackResult)
            {
                currentScene.GoBack();
                DisableISpyPanel();
            }
            return goBackResult;
        }
        return false;
    }

    /// <summary>
    /// Example: a camera at (0,0) with orthographic size 5 and aspect 1.6 gives iShift = (-8,-5). A
    /// ray origin of (0,0) then maps to (8/16, 5/10) = (0.5, 0.5).
    /// </summary>
    private Vector2 GetNormalizedMousePos(Ray ray)
    {
        Vector2 mousePos = ray.origin;
        mousePos -= iShift;
        mousePos.x /= iSizeX;
        mousePos.y /= iSizeY;

        return mousePos;
    }

    /// <summary>
    /// A null obj is a press with nothing held. It is tried against buttons, then, only when the
    /// panel is Regular, inventory slots to start a drag, then the back glow zone, then closeup
    /// back navigation, then scene activation. A non-null obj is the dragged item being dropped.
    /// </summary>
    public InputHelper.ActionInfo OnInputEvent(
        GameObject obj, Ray ray, Vector3 mousePosition, Vector2 scrnHeightNormPos)
    {
        if (obj == null)
        {
            Vector2 mousePos = ray.origin;
            int count = Mathf.Min(nOfSlots, invObjs.Count);
            if (TryPushSomeButton(mousePos))
                return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit, null);
            if (curState == State.Regular)
            {
                LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
                for (int i = 0; node != null && i < count; node = node.Next, i++)
                    if (node.Value != null && Vector2.Distance(GetSlotPos(i), mousePos) < interfaceIconRadius)
                    {
                        currentVis = ExtractObject(i);
                        if ((ToolTip.Instance.phase == ToolTip.Phase.Inactive)
                            || (ToolTip.Instance.currentTarget.transform != currentVis.transform))
                        {
                            ToolTip.Instance.Show(
                                currentVis.transform, InterfaceCamera.Instance.Cam,
                                currentVis.Unit.CurrentState.contextMsgId,
                                GameConfig.Instance.ToolTipOffset,
                                GameConfig.Instance.toolTipInterfaceDelay,
                                ToolTip.ShowManner.Follow);
                        }
                        return InputHelper.ActionInfo.Construct(
                            InputHelper.ActionType.Drag, currentVis.gameObject, true);
                    }
            }
            Vector2 vp = GameConfig.Instance.GetVirtualPos_Interface(mousePosition);
            if (BackGlowZone.Instance.Status && ChechBackGlow(vp))
            {
                BackGlowZone.Instance.DeactivateEffect();
                TryGoBack();
                return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit, null);
            }

            if ((currentScene != null) && (currentScene.isCloseup))
            {
                if (TryGoBackCloseup(ray))
                    return InputHelper.ActionInfo.Construct(
                        InputHelper.ActionType.Hit, null);
                else
                if (TryActivateSomething(null, mousePosition, ray) > 0)
                    return InputHelper.ActionInfo.Construct(
                        InputHelper.ActionType.Hit, null);
            }
            else
                if (TryActivateSomething(null, mousePosition, ray) > 0)
                    return InputHelper.ActionInfo.Construct(
                        InputHelper.ActionType.Hit, null);
        }
        else
        {
            // Result 1 hides the item, since it was consumed. Results 2 and 3 keep the drag alive.
            // Result 0 has already put the item back, so the tooltip is hidden and the drag ends.
            if (obj != currentVis.gameObject)
                return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null);
            int success = TryActivateSomething(currentVis, mousePosition, ray);
            if (success == 1)
                currentVis.renderer.enabled = false;
            else if (success == 2 || success == 3)
                return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Drag, obj, true);
            
            if (ToolTip.Instance.currentTarget != null)
                ToolTip.Instance.currentTarget.showManner = ToolTip.ShowManner.GivenPos;
            ToolTip.Instance.InitiateHide();
            currentVis = null;
            return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit, null);
        }
        // Reached when nothing handled the press. A click during a panel tween is still swallowed,
        // so the scene does not receive it.
        if (interfaceLock.IsLocked)
            return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Hit, null);
        return InputHelper.ActionInfo.Construct(InputHelper.ActionType.Skip, null);
    }

    #region Hover Events

    /// <summary>
    /// Reads the zones from GameConfig. The back zone width depends on the nearest screen aspect,
    /// so ReInitializeInterface calls this again.
    /// </summary>
    private void CalculateInterfaceZones()
    {
        vIRZone = GameConfig.Instance.inventoryReleaseZone;
        vIAZone = GameConfig.Instance.inventoryActivateZone;
        vTAZone = GameConfig.Instance.topActivateZone;
        vBAZone = GameConfig.Instance.backActivateZone;
        hpIZone = GameConfig.Instance.inventoryZoneLength / 2.0f;
        hmIZone = hpIZone * (-1.0f);
        hpBZone = GameConfig.Instance.backZoneLengthAspects[GameConfig.Instance.GetNearestAspectIndex()] / 2.0f;
        hmBZone = hpBZone * (-1.0f);
    }

    /// <summary>
    /// Requires a point low in the center band, a state other than Disabled, both locks free, a
    /// current scene, and a scene that allows going back.
    /// </summary>
    private bool ChechBackGlow(Vector2 vp)
    {
        return vp.y < vBAZone && vp.x <= hpBZone && vp.x >= hmBZone && curState != State.Disabled
                && !sceneLock.IsLocked && !gameEventsLock.IsLocked
                && currentScene != null && currentScene.CheckGoBack();
    }

    /// <summary>
    /// Ignored while dragging. The return value is true only when the pointer is over an inventory
    /// item. Hovering the bottom zone shows a Hidden panel, and hovering the top zone shows a
    /// Hidden top row. A running timer is topped up to the full delay, but a timer that is off, at
    /// -2000, stays off.
    /// </summary>
    public bool OnHoverIn(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
    {
        if (currentVis != null) return false;
        Ray ray = InterfaceCamera.Instance.Cam.ScreenPointToRay(mousePosition);
        Vector2 mousePos = ray.origin;

        // Button cursors use priority 5 and the item cursor uses priority 6, so each can be
        // claimed and released separately.
        if (SystemInfo.deviceType != DeviceType.Handheld)
        {
            int btnNum = ButtonBase.TryHit(mousePos, false);
            if (btnNum > -1)
                CursorManager.Instance.ClaimCursor(
                    5, ButtonBase.GetCursorByID(btnNum));
            else
                CursorManager.Instance.ReleaseCursor(5);
        }

        Vector2 vp = GameConfig.Instance.GetVirtualPos_Interface(mousePosition);

        if ((vp.y <= vIAZone && vp.x <= hpIZone && vp.x >= hmIZone
            || (curState == State.Regular && vp.y <= vIRZone && vp.x <= hpIZone && vp.x >= hmIZone))
            && InvPanelLocksNum <= 0)
        {
            BackGlowZone.Instance.DeactivateEffect();

            if (curState == State.Hidden)
                pendState = State.Regular;

            if (autoHideTimeLeft < GameConfig.Instance.interfaceAutoHideDelay && autoHideTimeLeft > -1000.0f)
                autoHideTimeLeft = GameConfig.Instance.interfaceAutoHideDelay;
        }
        else if (ChechBackGlow(vp) && InvPanelLocksNum <= 0)
            BackGlowZone.Instance.ActivateEffect();
        else
            BackGlowZone.Instance.DeactivateEffect();

        if (vp.y > vTAZone)
        {
            if (curTopState == TopState.Hidden)
                pendTopState = TopState.Regular;
            if (autoHideTopTimeLeft < GameConfig.Instance.interfaceAutoHideDelay && autoHideTopTimeLeft > -1000.0f)
                autoHideTopTimeLeft = GameConfig.Instance.interfaceAutoHideDelay;
        }

        int i = 0;
        int j = -1;
        if (curState == State.Regular)
        {
            for (LinkedListNode<InterfaceState_Visualizer> node = invObjs.First;
                 node != null && i < nOfSlots;
                 node = node.Next, i++)
                if (node.Value != null && Vector2.Distance(GetSlotPos(i), mousePos) < interfaceIconRadius)
                {
                    j = i;
                    break;
                }
        }

        // Staying on the same item returns early, so the tooltip and scaling are not restarted
        // every frame.
        if (j == lastHoverSlot && j > -1) return true;
        else if (j == lastHoverSlot && j < 0) return false;

        if (lastHoverSlot >= 0)
        {
            InterfaceState_Visualizer sel_obj = GetObject(lastHoverSlot);
            if (sel_obj != null)
                if (!sel_obj.IsMoving(tweenContext))
                    sel_obj.ScaleDown(tweenContext);
        }
        lastHoverSlot = j;

        if (j < 0)
        {
            ToolTip.Instance.InitiateHide();
            CursorManager.Instance.ReleaseCursor(6);
            return false;
        }

        InterfaceState_Visualizer sel_obj_vis = GetObject(j);
        sel_obj_vis.ScaleUp(tweenContext);
        LogicalUnit lu = LogicalUnitProcessor.Instance.units[sel_obj_vis.UnitName];
        ToolTip.Instance.Show(
            sel_obj_vis.transform, InterfaceCamera.Instance.Cam, 
            lu.CurrentState.contextMsgId,
            GameConfig.Instance.ToolTipOffset,
            GameConfig.Instance.toolTipInterfaceDelay,
            ToolTip.ShowManner.Follow);
        CursorManager.Instance.ClaimCursor(6, CursorManager.CursorType.Normal);

        return true;
    }

    public void OnHoverOut(GameObject obj, Vector3 mousePosition, InputHelper.InputPhase phase)
    { }

    #endregion

    /// <summary>
    /// Turns the top-row timer off, so the top row stays up until something restarts the timer.
    /// </summary>
    public void DisableAutoHideTop()
    {
        autoHideTopTimeLeft = -2000.0f;
    }

    // Update is called once per frame
    private void Update()
    {
        // The bottom timer is frozen while InvPanelLocksNum is above zero. When it passes zero it
        // is set to -2000 so it fires once, and a Regular panel hides without locking
        // interfaceLock. Example: a 5 second delay at 60 frames per second fires after about 300
        // frames.
        InputHelper.Instance.Tick(currentScene != null ? currentScene.isCloseup : false);
        if (autoHideTimeLeft > -1000.0f && InvPanelLocksNum <= 0)
            autoHideTimeLeft -= PerformanceManager.Instance.DeltaTime;

        if (autoHideTimeLeft < 0 && autoHideTimeLeft > -1000.0f)
        {
            autoHideTimeLeft = -2000.0f;
            if (curState == State.Regular)
                pendState = State.HiddenNoLock;
        }

        // The top timer counts down whatever the lock count is, and it hides only a Regular top
        // row.
        if (autoHideTopTimeLeft > -1000.0f)
            autoHideTopTimeLeft -= PerformanceManager.Instance.DeltaTime;

        if (autoHideTopTimeLeft < 0 && autoHideTopTimeLeft > -1000.0f)
        {
            autoHideTopTimeLeft = -2000.0f;
            if (curTopState == TopState.Regular)
                pendTopState = TopState.Hidden;
        }
    }

    /// <summary>
    /// Forces an input tick outside Update, with the same closeup flag.
    /// </summary>
    public void InputHelperForceUpdate()
    {
        InputHelper.Instance.Tick(currentScene != null ? currentScene.isCloseup : false, true);
    }

    /// <summary>
    /// One-shot. The target is cleared after a successful skip, so a second press returns false.
    /// </summary>
    public bool SkipButtonPushCallback()
    {
        if ((skipButtonTarget != null) && skipButtonTarget.CanSkipPuzzle())
        {
            skipButtonTarget.SkipPuzzle();
            skipButtonTarget = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// pendTopState ignores a repeated value, so it is first set to Hidden and then to Regular.
    /// This makes the Regular branch re-apply the button states, now with skipButtonActive true,
    /// even if the row was already shown. The charge time depends on whether the target is a
    /// minigame, and the top timer is turned off afterward.
    /// </summary>
    public void ActivateSkipButton(GameBase target)
    {
        if ((GameConfig.Instance != null) && !GameConfig.Instance.configParams.advancedMode)
            ButtonBase.GetButtonByID(bNavID).SetState(false);
        skipButtonActive = true;
        skipButtonTarget = target;
        pendTopState = TopState.Hidden;
        pendTopState = TopState.Regular;
        if (target is MiniGameBase)
            SkipButton.Instance.Rearm(SkipButtonPushCallback,
                GameConfig.Instance.miniGameSkipChargeTime, false);
        else
            SkipButton.Instance.Rearm(SkipButtonPushCallback, 
                GameConfig.Instance.iSpySkipChargeTime, false);
        autoHideTopTimeLeft = -2000.0f;
    }

    /// <summary>
    /// Button changes happen only while the top row is shown, and the top timer restarts only if it
    /// was off. The skip flag and target are cleared in every case.
    /// </summary>
    public void DeActivateSkipButton()
    {
        if (curTopState == TopState.Regular)
        {
            if ((GameConfig.Instance != null) && !GameConfig.Instance.configParams.advancedMode)
                ButtonBase.GetButtonByID(bNavID).SetState(true);
            SkipButton.Instance.Unarm();
            ButtonBase.GetButtonByID(bSkipID).SetState(false);

            if (autoHideTopTimeLeft < -1000.0f)
                autoHideTopTimeLeft = GameConfig.Instance.interfaceAutoHideDelay;
        }        
        skipButtonActive = false;
        skipButtonTarget = null;
    }

    /// <summary>
    /// The counter is created only once and placed above the panel center, offset in z.
    /// SetStringList later updates it, or removes it when the list is empty.
    /// </summary>
    public void EnableISpyPanel()
    {
        pendState = State.ISpy;

        if (iSpyCounterString == null)
        {
            iSpyCounterString = iSpyTextMeshStack.GetObject(iSpyTextMeshConfig);
            iSpyCounterString.iSpyString.state = ISpyObjectState.Reachable;
            iSpyCounterString.iSpyString.Text = "0";
            iSpyCounterString.link.transform.parent = ispyPanelTr;
            iSpyCounterString.link.gameObject.layer = gameObject.layer;
            Vector3 pos = ispyPanelTr.position;
            pos.y += iSpyCounterYShift;
            pos.z += iSpyStringZShift;
            iSpyCounterString.link.transform.position = pos;
        }
    }

    /// <summary>
    /// Example: 7 words with 3 rows need 3 columns. A 1.2 length gives a 0.4 step, placing the
    /// columns at -0.4, 0 and +0.4 from the panel center. A single column uses half the length as
    /// its step, which places it at -0.3. Word k goes to column k / rows, row k % rows, and row 0
    /// has the lowest y.
    /// </summary>
    private void UpdateIspyStringsPositions()
    {
        int columnsCount = iSpyStringByOrder.Count / iSpyTextRows;
        columnsCount += iSpyStringByOrder.Count % iSpyTextRows > 0 ? 1 : 0;

        float columnsStep = columnsCount > 1 ? iSpyMaxPanelLength / columnsCount :
                                               iSpyMaxPanelLength / 2.0f;

        Vector3 ispyPos = ispyPanelTr.position;

        for (int i = 0; i < columnsCount; i++)
        {
            float posX = ispyPos.x - iSpyMaxPanelLength / 2.0f + columnsStep / 2.0f +
                         columnsStep * i;

            for (int j = 0; j < iSpyTextRows; j++)
            {
                if (i * iSpyTextRows + j >= iSpyStringByOrder.Count)
                    break;

                float rowsStep = iSpyMaxPanelHeight / iSpyTextRows;
                float posY = ispyPos.y + ispyVertShift - iSpyMaxPanelHeight / 2.0f + rowsStep / 2.0f +
                             rowsStep * j;

                iSpyStringByOrder[i * iSpyTextRows + j].link.transform.position =
                    new Vector3(posX, posY, ispyPos.z + iSpyStringZShift);
            }
        }
    }

    /// <summary>
    /// Returns the counter and every word to their pools. If the panel is in ISpy, it then switches
    /// to Hidden, which locks the interface while the panel tweens away.
    /// </summary>
    public void DisableISpyPanel()
    {
        if (iSpyCounterString != null)
        {
            iSpyCounterString.FlushSelf();
            iSpyCounterString = null;
        }

        if (iSpyStringByOrder.Count > 0)
        {
            for (int i = 0; i < iSpyStringByOrder.Count; i++)
            {
                iSpyStringByOrder[i].FlushSelf();
            }

            iSpyStringById.Clear();
            iSpyStringByOrder.Clear();
        }

        if (curState == State.ISpy)
            pendState = State.Hidden;
    }

    /// <summary>
    /// The callback is copied and cleared before it is invoked. That way the callback can start
    /// another effect and register a new callback without the new one being erased.
    /// </summary>
    private void ISpyHopEffectOnAllComplete(
        PrefabComponentCollector<ISpyHopEffect>.Controller effectCtl)
    {
        effectCtl.FlushSelf();

        activeISpyStringAnimCount--;
        if (animCompleteCallback != null)
        {
            System.Action animCompleteCallbackCopy = animCompleteCallback;
            animCompleteCallback = null;
            animCompleteCallbackCopy();
        }
    }

    private void ISpyPuffEffectOnComplete(
        PrefabComponentCollector<ISpyPuffEffect>.Controller effectCtl)
    {
        effectCtl.FlushSelf();
    }

    /// <summary>
    /// When the hop lands, a pooled puff effect plays at its end position and returns itself to the
    /// pool when finished.
    /// </summary>
    private void ISpyHopEffectOnHopComplete(
        PrefabComponentCollector<ISpyHopEffect>.Controller effectCtl)
    {
        PrefabComponentCollector<ISpyPuffEffect>.Controller puffEffectCtl =
            iSpyPuffEffectStack.GetObject(iSpyPuffEffectConfig);
        puffEffectCtl.link.Animate(effectCtl.link.EndPos,
            ISpyPuffEffectOnComplete, puffEffectCtl);
    }

    private void HintEffectComplete(PrefabComponentCollector<HintEffect>.Controller effect)
    {
        effect.FlushSelf();
    }

    public int GetActiveStringAnimations()
    {
        return activeISpyStringAnimCount;
    }

    public static void InvokeSetStringList(
        StringID[] idList,  ISpyObjectState[] strStates, int counter)
    {
        if (Instance != null)
            Instance.SetStringList(idList, strStates, counter);
    }

    /// <summary>
    /// Rebuilds the list from scratch. Entries with a null id or with no matching state are
    /// skipped. Dictionary.Add throws if the same id appears twice.
    /// </summary>
    public void SetStringList(StringID[] idList, ISpyObjectState[] strStates, int counter)
    {
        for (int i = 0; i < iSpyStringByOrder.Count; i++)
        {
            iSpyStringByOrder[i].FlushSelf();
        }

        iSpyStringById.Clear();
        iSpyStringByOrder.Clear();

        bool counterFlushed = true;

        if (idList != null && strStates != null)
        {
            for (int i = 0; i < idList.Length; i++)
            {
                if (idList[i] == null || strStates.Length <= i)
                    continue;
                counterFlushed = false;

                ISpyTextMeshCollector.Controller textMeshCtl =
                    iSpyTextMeshStack.GetObject(iSpyTextMeshConfig);
                textMeshCtl.iSpyString.Text = StringsHelper.Create(
                        idList[i], null).GetString();
                textMeshCtl.iSpyString.state = strStates[i];
                textMeshCtl.link.transform.parent = ispyPanelTr;
                textMeshCtl.link.gameObject.layer = gameObject.layer;

                iSpyStringById.Add(idList[i], textMeshCtl);
                iSpyStringByOrder.Add(textMeshCtl);
            }
        }

        // Updating the counter requires iSpyCounterString, created by EnableISpyPanel. When no
        // entries were added, the counter is removed instead, if it is still there.
        if (!counterFlushed)
        {
            iSpyCounterString.iSpyString.Text = counter.ToString();
            UpdateIspyStringsPositions();
        }
        else if (iSpyCounterString != null)
        {
            iSpyCounterString.FlushSelf();
            iSpyCounterString = null;
        }
    }

    /// <summary>
    /// The hint effect's depth is fixed just in front of the interface camera, regardless of the
    /// screen point's z.
    /// </summary>
    public void EmitHintParticleEffect(Vector3 startAnimScrnCoords)
    {
        PrefabComponentCollector<HintEffect>.Controller hintEffectCtl =
                hintEffectStack.GetObject(hintEffectConfig);

        Vector3 newPos = InterfaceCamera.Instance.Cam.ScreenToWorldPoint(startAnimScrnCoords);

        newPos.z = InterfaceCamera.Instance.Cam.transform.position.z + iSpyHopEffectZOffset;

        hintEffectCtl.link.Animate(newPos, HintEffectComplete, hintEffectCtl);
    }

    /// <summary>
    /// For an id not in the current list, the callback runs at once and no effect starts. Otherwise
    /// the flight time is distance divided by speed: a 1.5 unit path at speed 3 takes 0.5 seconds.
    /// </summary>
    public void EmitISpyParticleEffect(StringID idTarget, Vector3 startAnimScrnCoords,
        System.Action _animCompleteCallback)
    {
        if (!iSpyStringById.ContainsKey(idTarget))
        {
            _animCompleteCallback();
            return;
        }

        PrefabComponentCollector<ISpyHopEffect>.Controller iSpyFx =
            iSpyHopEffectStack.GetObject(iSpyHopEffectConfig);

        Vector3 newPos = InterfaceCamera.Instance.Cam.ScreenToWorldPoint(startAnimScrnCoords);

        newPos.z = InterfaceCamera.Instance.Cam.transform.position.z + iSpyHopEffectZOffset;
        Vector3 endPos = iSpyStringById[idTarget].link.transform.position;
        endPos.z = newPos.z;

        float time = (endPos - newPos).magnitude / GameConfig.Instance.iSpyHopEffectSpeed;

        iSpyFx.link.Animate(newPos, endPos, time, ISpyHopEffectOnHopComplete,
            ISpyHopEffectOnAllComplete, iSpyFx);
        activeISpyStringAnimCount++;
        animCompleteCallback = _animCompleteCallback;
    }

    public static void InvokeEmitISpyParticleEffect(
        StringID idTarget, Vector3 startAnimScrnCoords, System.Action animCompleteCallback)
    {
        // With no interface present, the callback is still invoked, so the caller does not wait
        // forever.
        if(Instance != null)
            Instance.EmitISpyParticleEffect(idTarget, startAnimScrnCoords, animCompleteCallback);
        else
            animCompleteCallback();
    }

    #endregion

    #region Snapshot

    /// <summary>
    /// Records the scene, storing a chapter of 0 or below as -1. Slots are saved with
    /// LoadInventory's numbering, but empty entries are skipped, so the numbers come out compacted.
    /// The right list continues counting from the compacted visible count, and the result is kept
    /// as the pending snapshot.
    /// </summary>
    public void TakeSnapshot(SaveGame target)
    {
        if (currentScene != null)
        {
            target.lastChapter = currentScene.chapter > 0 ? currentScene.chapter : -1;
            target.lastScene = currentScene.scene;
            target.lastSuffix = currentScene.suffix;
        }
        else
        {
            target.lastChapter = -1;
            target.lastScene = 0;
            target.lastSuffix = 0;
        }

        target.invLBVisSlots = new Dictionary<string, int>();
        target.invVisSlots = new Dictionary<string, int>();
        target.invRBVisSlots = new Dictionary<string, int>();

        LinkedListNode<InterfaceState_Visualizer> node;

        node = invObjsLeft.Last;

        int i = -1;

        while (node != null)
        {
            if (node.Value == null)
            {
                node = node.Previous;
                continue;
            }

            target.invLBVisSlots.Add(node.Value.UniqueKey, i);
            i--;
            node = node.Previous;
        }

        node = invObjs.First;
        i = 0;
        bool currentHoveredRemembered = false;

        while (node != null)
        {
            if (node.Value != null)
                target.invVisSlots.Add(node.Value.UniqueKey, i);
            else
                if (currentVis != null && !currentHoveredRemembered)
                {
                    target.invVisSlots.Add(currentVis.UniqueKey, i);
                    currentHoveredRemembered = true;
                }
                else
                {
                    node = node.Next;
                    continue;
                }

            i++;
            node = node.Next;
        }

        node = invObjsRight.First;

        while (node != null)
        {
            if (node.Value == null)
            {
                node = node.Next;
                continue;
            }

            target.invRBVisSlots.Add(node.Value.UniqueKey, i);
            i++;
            node = node.Next;
        }

        save = target;
    }

    /// <summary>
    /// Only stores the snapshot. The next LoadInventory applies it and then clears it.
    /// </summary>
    public static void ApplySnapshot(SaveGame target)
    {
        save = target;
    }

    #endregion

    /// <summary>
    /// Static, so a snapshot taken or applied before an interface exists still reaches the next
    /// LoadInventory call.
    /// </summary>
    private static SaveGame save;
}

#endregion
