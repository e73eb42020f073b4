/*
 * Keeps a map of scenes joined by portal units, tracks which units are worth hinting in each
 * scene, and on request searches outward from the current scene. The search looks for a unit that
 * can change state alone or with an activator unit in an Inventory state, then marks it on screen.
 * OnLogicalStateChanged drains change records into portal link edits and ProcessUnitChange, which
 * keeps candidates, activators and activatorSymbols in step. Reactivate rebuilds all of this and
 * must run before any hint request. SetCurrentScene must follow it, because a rebuilt map has no
 * current scene.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

public class HintManager:
    ManagerBase, ILogicalChangeReceiver
{
    private const int sceneCode = 0x03050200;

    public static HintManager Instance = null;

    /// <summary>
    /// Pulls records until GetNextRecord returns null. A Portal state's name is parsed as the scene
    /// it leads to, and its stateSceneHint is the scene it stands in. Portal to portal in one scene
    /// retargets the link, across scenes removes one link and adds another, non-portal to portal
    /// adds a link, and portal to non-portal removes one. Other transitions leave the map
    /// unchanged.
    /// </summary>
    public void OnLogicalStateChanged()
    {
        StateChangeRecord record = LogicalUnitProcessor.Instance.GetNextRecord(sceneCode);
        while (record != null)
        {
            if (LogicalUnitProcessor.Instance.units[record.unitName].states[record.fromState].stateType == LogicalUnit.StateType.Portal
                && LogicalUnitProcessor.Instance.units[record.unitName].states[record.toState].stateType == LogicalUnit.StateType.Portal)
            {
                if (LogicalUnitProcessor.Instance.units[record.unitName].states[record.fromState].stateSceneHint
                    == LogicalUnitProcessor.Instance.units[record.unitName].states[record.toState].stateSceneHint)
                {
                    HogScene originScene = LogicalUnitProcessor.Instance.units[record.unitName].states[record.fromState].stateSceneHint;
                    HogScene fwdSceneOld = HogScene.Parse(LogicalUnitProcessor.Instance.units[record.unitName].states[record.fromState].name);
                    HogScene fwdSceneNew = HogScene.Parse(LogicalUnitProcessor.Instance.units[record.unitName].states[record.toState].name);
                    gameMap.UpdateNode(originScene, fwdSceneOld, fwdSceneNew);
                }
                else
                {
                    HogScene originScene = LogicalUnitProcessor.Instance.units[record.unitName].states[record.fromState].stateSceneHint;
                    HogScene fwdSceneOld = HogScene.Parse(LogicalUnitProcessor.Instance.units[record.unitName].states[record.fromState].name);
                    gameMap.UpdateNode(originScene, fwdSceneOld, null);

                    originScene = LogicalUnitProcessor.Instance.units[record.unitName].states[record.toState].stateSceneHint;
                    HogScene fwdSceneNew = HogScene.Parse(LogicalUnitProcessor.Instance.units[record.unitName].states[record.toState].name);
                    gameMap.UpdateNode(originScene, null, fwdSceneNew);
                }
            }
            else if (LogicalUnitProcessor.Instance.units[record.unitName].states[record.fromState].stateType != LogicalUnit.StateType.Portal
                && LogicalUnitProcessor.Instance.units[record.unitName].states[record.toState].stateType == LogicalUnit.StateType.Portal)
            {
                HogScene originScene = LogicalUnitProcessor.Instance.units[record.unitName].states[record.toState].stateSceneHint;
                HogScene fwdSceneNew = HogScene.Parse(LogicalUnitProcessor.Instance.units[record.unitName].states[record.toState].name);
                gameMap.UpdateNode(originScene, null, fwdSceneNew);
            }
            else if (LogicalUnitProcessor.Instance.units[record.unitName].states[record.fromState].stateType == LogicalUnit.StateType.Portal
                && LogicalUnitProcessor.Instance.units[record.unitName].states[record.toState].stateType != LogicalUnit.StateType.Portal)
            {
                HogScene originScene = LogicalUnitProcessor.Instance.units[record.unitName].states[record.fromState].stateSceneHint;
                HogScene fwdSceneOld = HogScene.Parse(LogicalUnitProcessor.Instance.units[record.unitName].states[record.fromState].name);
                gameMap.UpdateNode(originScene, fwdSceneOld, null);
            }

            // Runs for every record, portal or not.
            ProcessUnitChange(
                LogicalUnitProcessor.Instance.units[record.unitName],
                record.fromState,
                record.toState);

            record = LogicalUnitProcessor.Instance.GetNextRecord(sceneCode);
        }
    }

    /// <summary>
    /// Starts a new Map, which drops old links and curScene, then links each unit that is currently
    /// in a Portal state. Portals without a stateSceneHint are skipped.
    /// </summary>
    private void GenerateMap()
    {
        gameMap = new Map();
        //portals  
        foreach (KeyValuePair<string, LogicalUnit> lu in LogicalUnitProcessor.Instance.units)
        {
            if (lu.Value.CurrentState.stateType == LogicalUnit.StateType.Portal)
            {
                HogScene originScene = lu.Value.CurrentState.stateSceneHint;
                if (originScene == null) continue;
                HogScene fwdScene = HogScene.Parse(lu.Value.CurrentState.name);
                gameMap.UpdateNode(originScene, null, fwdScene);
            }
        }
    }

    /// <summary>
    /// Removing first keeps the later Add into activatorSymbols from throwing on a unit already
    /// present. oldState -1 marks an initial build. A unit becomes a candidate of its state's scene
    /// when it leads to a different next state of type Action or Inventory and is itself neither
    /// Inventory nor Internal. It becomes an activator when it is in an Inventory state and
    /// CheckActivation toward its next state succeeds with no activator.
    /// </summary>
    private void ProcessUnitChange(LogicalUnit unit, int oldState, int newState)
    {
        //remove from fwd
        activators.Remove(unit);
        activatorSymbols.Remove(unit);

        //remove from candidates
        if (oldState > -1)
        {
            HogScene originScene = unit.states[oldState].stateSceneHint;
            if (originScene != null)
            {
                gameMap.GetNode(originScene).candidates.Remove(unit);
            }
        }

        //add candidate
        int nextStateNum = unit.states[newState].nextStateNum;
        if (newState != nextStateNum)
        {
            if (unit.states[nextStateNum].stateType == LogicalUnit.StateType.Action
                || unit.states[nextStateNum].stateType == LogicalUnit.StateType.Inventory)
                if (unit.states[newState].stateType != LogicalUnit.StateType.Inventory
                    && unit.states[newState].stateType != LogicalUnit.StateType.Internal)
                {
                    HogScene originScene = unit.states[newState].stateSceneHint;
                    if (originScene != null)
                    {
                        gameMap.GetNode(originScene).candidates.Add(unit);
                    }
                }
        }

        //check for possible activation
        string dummy;
        if (unit.states[newState].stateType == LogicalUnit.StateType.Inventory
            && LogicalUnitProcessor.Instance.CheckActivation(unit.name, null, unit.states[newState].nextStateNum, out dummy))
        {
            activatorSymbols.Add(unit, LogicalUnitProcessor.Instance.GetUnitStateChangeSymbols(unit, newState));
            activators.Add(unit);
        }
    }

    /// <summary>
    /// Feeds every unit through ProcessUnitChange as if it were just entering its current state.
    /// </summary>
    private void GenerateUnitsCollections()
    {
        activators = new HashSet<LogicalUnit>();
        activatorSymbols = new Dictionary<LogicalUnit, HashSet<string>>();
        foreach (KeyValuePair<string, LogicalUnit> lu in LogicalUnitProcessor.Instance.units)
        {
            ProcessUnitChange(lu.Value, -1, lu.Value.currentStateNum);
        }
    }

    /// <summary>
    /// GenerateMap must come first, because it replaces gameMap and would discard candidates added
    /// to the old map.
    /// </summary>
    public void Reactivate()
    {
        LogicalUnitProcessor.Instance.AddEventsReceiverDelayed(this);
        GenerateMap();
        GenerateUnitsCollections();
    }

    public void SetCurrentScene(HogScene scene)
    {
        gameMap.curScene = scene;
    }

    private HashSet<LogicalUnit> activators;
    private Dictionary<LogicalUnit, HashSet<string>> activatorSymbols;

    private Map gameMap;
    private HashSet<HogScene> visited = new HashSet<HogScene>();

    /// <summary>
    /// Returns a hint for the first candidate, in set order, that CheckActivation accepts either
    /// alone or with an activator carrying the symbol it reports. With onlyWithActivators set,
    /// candidates that could activate alone are passed over unless their next state is Inventory or
    /// high priority. Candidates that need an activator are still tried.
    /// </summary>
    private Hint TryHintForScene(HogScene scene, bool onlyWithActivators)
    {
        Hint hint = null;
        Node nd = gameMap.GetNode(scene);
        foreach (LogicalUnit lu in nd.candidates)
        {
            string activatorSymbol;
            bool canActivate = LogicalUnitProcessor.Instance.CheckActivation(lu.name, null, -1, out activatorSymbol);
            if (onlyWithActivators && canActivate && lu.NextState.stateType != LogicalUnit.StateType.Inventory
                && !lu.NextState.stateHintHighPrio)
                continue;
            if (canActivate)
            {
                hint = new Hint();
                hint.target = lu;
                hint.scene = scene;
            }
            else if (!string.IsNullOrEmpty(activatorSymbol))
            {
                foreach (var act in activators)
                {
                    string dummy;
                    if (activatorSymbols[act].Contains(activatorSymbol)
                        && LogicalUnitProcessor.Instance.CheckActivation(lu.name, act.name, -1, out dummy))
                    {
                        hint = new Hint();
                        hint.target = lu;
                        hint.scene = scene;
                        break;
                    }
                    if (hint != null)
                        break;
                }
            }
            if (hint != null)
                break;
        }
        return hint;
    }

    /// <summary>
    /// Depth-first search over this scene, then its forward scenes, then its back scene; noway is
    /// the scene just left, so a step never goes straight back. A limit n &gt;= 0 reaches n portal
    /// hops in priority mode: 2 covers the current scene, its neighbours and theirs. A limit of -1
    /// means non-priority with no depth limit, since decrementing never reaches 0; that pass visits
    /// each scene once (visited), so a loop of portals ends it.
    /// </summary>
    private Hint SearchHint(HogScene scene, HogScene noway, int prioritySearchLimit)
    {
        Hint ret = null;
        // Only the unlimited pass uses visited; the limited pass relies on its depth and may reach
        // a scene twice.
        if (prioritySearchLimit < 0 && !visited.Add(scene)) return null;
        if (prioritySearchLimit > -1)
        {
            ret = TryHintForScene(scene, true);
        }
        else
        {
            ret = TryHintForScene(scene, false);
        }
        if (ret == null)
        {
            Node nd = gameMap.GetNode(scene);
            // With limit 1, neighbours are checked at limit 0 and not expanded further.
            if (prioritySearchLimit != 0)
            {
                foreach (Node n in nd.fwd)
                {
                    if (n.scene != noway)
                    {
                        ret = SearchHint(n.scene, scene, prioritySearchLimit - 1);
                    }
                    if (ret != null)
                        return ret;
                }
                if (nd.back != null && nd.back.scene != noway)
                {
                    // The back branch's result is returned whether or not it found anything.
                    ret = SearchHint(nd.back.scene, scene, prioritySearchLimit - 1);
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Runs the priority search when hintPrioritySearchDepth is 0 or more, and the unlimited search
    /// with visited cleared if that fails. A found hint gets its scene plus its back chain.
    /// </summary>
    private Hint CalculateHint()
    {
        Hint ret = null;
        HogScene startScene = gameMap.curScene;
        if (GameConfig.Instance.hintPrioritySearchDepth > -1)
        {
            ret = SearchHint(startScene, null, GameConfig.Instance.hintPrioritySearchDepth);
        }
        if (ret == null)
        {
            visited.Clear();
            ret = SearchHint(startScene, null, -1);
        }

        if (ret != null)
        {
            ret.scenes.Add(ret.scene);
            FillupPortalScenes(gameMap.GetNode(ret.scene), ret);
        }

        return ret;
    }

    /// <summary>
    /// Follows back links, adding each scene. The 30-hop cap ends the walk even if back links form
    /// a loop, since UpdateNode only ever overwrites them.
    /// </summary>
    private void FillupPortalScenes(Node node, Hint hint, int depth = 0)
    {
        if (depth == 30)
        {
            return;
        }
        if ((node.back != null))
        {
            hint.scenes.Add(node.back.scene);
            FillupPortalScenes(node.back, hint, depth + 1);
        }
    }

    /// <summary>
    /// If no HintGizmo matches, GetHintGlPos returns the transform's own position and the bounds
    /// centre is used; a gizmo sitting exactly on its parent counts the same. The closeup camera
    /// projects when the current scene is a closeup, otherwise the scene camera does.
    /// </summary>
    public Vector3 GetHintScreenPos(Collider col, string unitName)
    {
        Vector3 result = col.transform.position;
        Vector3 newRes = GetHintGlPos(col.transform, unitName);
        if (result == newRes)
        {
            result = col.bounds.center;
        }
        else
        {
            result = newRes;
        }

        if (Interface.Instance.currentScene.isCloseup)
        {
            result = CloseupCamera.Instance.Cam.WorldToScreenPoint(result);
        }
        else
        {
            result = SceneCamera.Instance.Cam.WorldToScreenPoint(result);
        }
        return result;
    }

    /// <summary>
    /// Checks direct children only and returns the first HintGizmo whose unitName matches, or else
    /// the target's position.
    /// </summary>
    private Vector3 GetHintGlPos(Transform target, string unitName)
    {
        Vector3 result = target.position;
        foreach (Transform child in target)
        {
            HintGizmo hg = child.GetComponent<HintGizmo>();
            if (hg != null)
            {
                if (hg.unitName == unitName)
                {
                    result = child.position;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Same as the collider overload, without the bounds fallback.
    /// </summary>
    public Vector3 GetHintScreenPos(Transform target, string unitName)
    {
        Vector3 result = GetHintGlPos(target, unitName);

        if (Interface.Instance.currentScene.isCloseup)
        {
            result = CloseupCamera.Instance.Cam.WorldToScreenPoint(result);
        }
        else
        {
            result = SceneCamera.Instance.Cam.WorldToScreenPoint(result);
        }
        return result;
    }

    /// <summary>
    /// True only when a hint exists in the current scene. Every call runs a full search.
    /// </summary>
    public bool CheckHintOnCurScene()
    {
        Hint hint = CalculateHint();
        if (hint == null)
        {
            return false;
        }
        if (hint.scene == gameMap.curScene)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// If the hint is in this scene, the target is marked. If this scene lies on the hint's back
    /// chain, a portal to the next scene on that chain toward the hint is marked. Otherwise
    /// backScreenPos is marked.
    /// When no matching portal is found, nothing is shown.
    /// </summary>
    public void GetHint(Vector3 backScreenPos)
    {
        Hint hint = CalculateHint();
        if (hint == null)
            return;
        if (hint.scene == gameMap.curScene)
        {
            // With no collider, the target is treated as a mini game. The first
            // MiniGame_Visualizer decides between marking a random eye-spy item and showing its
            // instructions with the hint sound.
            Collider col = Interface.Instance.currentScene.activeZoneHelper.GetAnyCollider(hint.target);
            if (col == null)
            {
                //mini games
                MiniGame_Visualizer targetMGVisualizer = null;
                foreach (var vis in Interface.Instance.currentScene.visualizers)
                {
                    if (vis is MiniGame_Visualizer)
                    {
                        targetMGVisualizer = vis as MiniGame_Visualizer;
                        break;
                    }
                }
                if (targetMGVisualizer == null)
                {
                    return;
                }
                if (targetMGVisualizer.miniGame is EyeSpyBase)
                {
                    Transform trans = (targetMGVisualizer.miniGame as EyeSpyBase).GetRandomItemForHint();
                    if (trans == null)
                    {
                        return;
                    }
                    Interface.Instance.EmitHintParticleEffect(GetHintScreenPos(trans, hint.target.name));
                }
                else if (targetMGVisualizer.miniGame is MiniGameBase && InfoPopUp.Instance != null)
                {
                    DynamicManager<AudioManager>.Instance.Play(GameConfig.Instance.hintSound, this);
                    InfoPopUp.Instance.Show((targetMGVisualizer.miniGame as MiniGameBase).instructionString, null);
                }
                return;
            }
            Interface.Instance.EmitHintParticleEffect(GetHintScreenPos(col, hint.target.name));
        }
        else if (hint.scenes.Contains(gameMap.curScene))
        {
            // The first scene back from the hint whose back is this scene is the next one toward it.
            Node next = gameMap.GetNode(hint.scene);
            // The loop ends because curScene is in hint.scenes, which here is on the back chain
            // from hint.scene, and each scene has one node.
            while (next.back != gameMap.GetCurrentNode())
                next = next.back;
            foreach (GameSceneRichComponent gsrc in Interface.Instance.currentScene.gameSceneComponents)
            {
                if (gsrc is Portal_Activator)
                {
                    if ((gsrc as Portal_Activator).scene != null)
                    {
                        if (next.scene.Equals((gsrc as Portal_Activator).scene))
                        {
                            Interface.Instance.EmitHintParticleEffect(GetHintScreenPos(gsrc.activeZoneCollider
                                , hint.target.name));
                            return;
                        }
                    }
                }
            }
        }
        else
        {
            Interface.Instance.EmitHintParticleEffect(backScreenPos);
        }
    }

    public HintManager() { }

    /// <summary>
    /// One scene in the map: back is the scene that last linked to it, fwd holds the scenes its
    /// portals lead to, and candidates holds the units to hint in it.
    /// </summary>
    private class Node
    {
        public Node back;
        public List<Node> fwd = new List<Node>();
        public HogScene scene;
        public HashSet<LogicalUnit> candidates = new HashSet<LogicalUnit>();
    }

    private class Map
    {
        public HogScene curScene;
        private Dictionary<HogScene, Node> nodes = new Dictionary<HogScene, Node>();

        /// <summary>
        /// Creates nodes on demand, so any non-null scene gets a node; HogScene value equality keys
        /// them.
        /// </summary>
        public Node GetNode(HogScene scene)
        {
            if (scene == null)
                return null;

            Node nd = null;
            if (!nodes.ContainsKey(scene))
            {
                nd = new Node();
                nd.scene = scene;
                nodes.Add(scene, nd);
            }
            else
            {
                nd = nodes[scene];
            }
            return nd;
        }

        /// <summary>
        /// Removing a forward link leaves the old destination's back reference unchanged. A null
        /// target changes nothing, as GenerateMap leaves such portals out.
        /// </summary>
        public void UpdateNode(HogScene target,
                               HogScene oldFwd = null, HogScene newFwd = null)
        {
            Node nd = GetNode(target);
            if (nd == null) return;
            if (oldFwd != null)
            {
                Node oldNd = GetNode(oldFwd);
                if (nd.fwd.Contains(oldNd))
                {
                    nd.fwd.Remove(oldNd);
                }
            }
            if (newFwd != null)
            {
                // The destination's back is overwritten, so when several scenes link to one, the
                // last link made wins.
                Node newNd = GetNode(newFwd);
                if (!nd.fwd.Contains(newNd))
                {
                    nd.fwd.Add(newNd);
                }
                if (newNd.back != nd)
                {
                    newNd.back = nd;
                }
            }
        }

        public Node GetCurrentNode()
        {
            return GetNode(curScene);
        }
    }

    /// <summary>
    /// Search result: the unit to act on, its scene, and in scenes that scene plus its back chain,
    /// which GetHint uses to pick a portal.
    /// </summary>
    public class Hint
    {
        public LogicalUnit target;
        public HogScene scene;
        public HashSet<HogScene> scenes = new HashSet<HogScene>();
    }
}
