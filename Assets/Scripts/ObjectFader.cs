using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton that fades objects by the alpha of their renderers' materials, ticked each frame like
/// SimpleTweener. FadeOut brings an object up to full alpha, FadeIn takes it down to none (the
/// object is the fade). Fades live in contexts; one object has at most one fade per context.
/// </summary>
public class ObjectFader : MonoBehaviour
{
    public enum Operation { FadeIn, FadeOut }
    public enum Params { DisableRenderer }

    public delegate void FadeCompleteCallback(GameObject target, Operation opType);
    public delegate bool FadeSetCallback(GameObject target, float level);

    public static ObjectFader Instance = null;

    /// <summary>
    /// Ordered queue of fades, walked like SimpleTweener's: past noBlock fades only, so the first
    /// blocking fade holds back the ones after it.
    /// </summary>
    private class Context
    {
        private class Target
        {
            public GameObject go;
            public bool noBlock;

            Operation op;
            float time;
            bool disableRenderer;
            FadeCompleteCallback doneCallback;
            FadeSetCallback extCallback;

            Renderer[] renderers;
            float level;

            public static Target Create(GameObject go, bool recursive, bool noBlock, Operation op, float time, bool disableRenderer, FadeCompleteCallback doneCallback, FadeSetCallback extCallback)
            {
                var target = new Target();
                target.go = go;
                target.Replace(recursive, noBlock, op, time, disableRenderer, doneCallback, extCallback);
                return target;
            }

            /// <summary>
            /// Re-aims the fade from the object's present alpha; a disabled renderer counts as
            /// alpha 0 and is switched on.
            /// </summary>
            public void Replace(bool recursive, bool noBlock, Operation op, float time, bool disableRenderer, FadeCompleteCallback doneCallback, FadeSetCallback extCallback)
            {
                this.noBlock = noBlock;
                this.op = op;
                this.time = time;
                this.disableRenderer = disableRenderer;
                this.doneCallback = doneCallback;
                this.extCallback = extCallback;

                renderers = GetRenderers(go, recursive);
                level = (renderers.Length > 0 && renderers[0].enabled) ? renderers[0].material.color.a : 0;
                SetLevel(renderers, level, true);
            }

            public void ExecDoneCallback()
            {
                if (doneCallback != null)
                    doneCallback(go, op);
            }

            /// <summary>
            /// The time is that of a full fade, so a fade from half way takes half of it.
            /// </summary>
            public bool Tick()
            {
                float end = op == Operation.FadeOut ? 1 : 0;
                float step = time > 0 ? PerformanceManager.Instance.DeltaTime / time : 1;

                level = end > level ? Mathf.Min(end, level + step) : Mathf.Max(end, level - step);

                bool doneStatus = level == end;
                if (extCallback != null && extCallback(go, level))
                    doneStatus = true;

                SetLevel(renderers, level, !(doneStatus && op == Operation.FadeIn && disableRenderer));
                return doneStatus;
            }
        }

        private LinkedList<Target> queue = new LinkedList<Target>();

        public void Tick()
        {
            if (queue.Count == 0)
                return;

            var ptr = queue.First;
            do
            {
                LinkedListNode<Target> nextPtr = null;
                Target trg = ptr.Value;

                if (trg.noBlock)
                    nextPtr = ptr.Next;

                if (trg.Tick())
                {
                    queue.Remove(ptr);
                    trg.ExecDoneCallback();
                }

                ptr = nextPtr;
            }
            while (ptr != null);
        }

        public Context Destroy()
        {
            queue.Clear();
            return this;
        }

        LinkedListNode<Target> Find(GameObject go)
        {
            for (var node = queue.First; node != null; node = node.Next)
                if (node.Value.go == go)
                    return node;
            return null;
        }

        public bool CheckFadeStatus(GameObject go)
        {
            return Find(go) != null;
        }

        public void Fade(GameObject go, bool recursive, bool noBlock, Operation op, float time, bool disableRenderer, FadeCompleteCallback doneCallback, FadeSetCallback extCallback)
        {
            var node = Find(go);
            if (node == null)
                queue.AddLast(Target.Create(go, recursive, noBlock, op, time, disableRenderer, doneCallback, extCallback));
            else
                node.Value.Replace(recursive, noBlock, op, time, disableRenderer, doneCallback, extCallback);
        }

        public void Terminate(GameObject go, bool sendDoneCallback)
        {
            var queueArray = new Target[queue.Count];
            queue.CopyTo(queueArray, 0);

            for (var i = 0; i < queueArray.Length; ++i)
            {
                if (queueArray[i].go == go)
                {
                    queue.Remove(queueArray[i]);

                    if (sendDoneCallback)
                        queueArray[i].ExecDoneCallback();
                }
            }
        }
    }

    static Renderer[] GetRenderers(GameObject go, bool recursive)
    {
        if (recursive)
            return go.transform.GetComponentsInChildren<Renderer>(true);
        return go.renderer != null ? new Renderer[] { go.renderer } : new Renderer[0];
    }

    static void SetLevel(Renderer[] renderers, float level, bool rendererEnabled)
    {
        for (int i = 0; i < renderers.Length; ++i)
        {
            Color color = renderers[i].material.color;
            color.a = level;
            renderers[i].material.color = color;
            renderers[i].enabled = rendererEnabled;
        }
    }

    /// <summary>
    /// null stands for the default context everywhere a context is taken.
    /// </summary>
    Context defaultContext = new Context();
    LinkedList<Context> externalContexts = new LinkedList<Context>();

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public object CreateContext()
    {
        return externalContexts.AddLast(new Context()).Value;
    }

    public void DestroyContext(object context)
    {
        externalContexts.Remove(((Context)context).Destroy());
    }

    Context GetContext(object context)
    {
        return (context == null) ? defaultContext : (Context)context;
    }

    public void Fade(GameObject target, bool recursive, bool noBlock, Operation op, float time, FadeCompleteCallback doneCallback, object context)
    {
        GetContext(context).Fade(target, recursive, noBlock, op, time, false, doneCallback, null);
    }

    public void Fade(GameObject target, bool recursive, bool noBlock, Operation op, float time, Params param, FadeCompleteCallback doneCallback, FadeSetCallback extCallback, object context)
    {
        GetContext(context).Fade(target, recursive, noBlock, op, time, param == Params.DisableRenderer, doneCallback, extCallback);
    }

    public bool CheckFadeStatus(GameObject target, object context)
    {
        return GetContext(context).CheckFadeStatus(target);
    }

    public void Terminate(GameObject target, bool sendDoneCallback, object context)
    {
        GetContext(context).Terminate(target, sendDoneCallback);
    }

    /// <summary>
    /// Puts the object at full alpha when visible, else at none with its renderers off under
    /// DisableRenderer. Fades running on it are not stopped.
    /// </summary>
    public void SetInitialState(GameObject target, bool recursive, Params param, bool visible)
    {
        SetLevel(GetRenderers(target, recursive), visible ? 1 : 0, visible || param != Params.DisableRenderer);
    }

    void Update()
    {
        defaultContext.Tick();

        for (var ctx = externalContexts.First; ctx != null; ctx = ctx.Next)
            ctx.Value.Tick();
    }
}
