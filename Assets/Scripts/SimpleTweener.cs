/*
 * Animates float values frame by frame and reports each value and each completion through
 * callbacks, from a single persistent instance. Tweens live in contexts: a built-in default one,
 * plus external ones that callers create and get back as opaque handles. Within a context, targets
 * run in queue order. A target holds back the ones queued after it unless it is marked noBlock.
 * Update ticks every context and switches itself off once all queues are empty; a new Tween call
 * switches it back on. Scene fade-in and closeup pop-out completions clear only the default
 * context.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SimpleTweener : MonoBehaviour, ICloseupEventsReceiver, ISceneEventsReceiver
{
	/// <summary>
	/// The done callback gets the id after the tween has left its queue. The set callback gets
	/// every new value, and returning true from it ends the tween early.
	/// </summary>
	public delegate void TweenCompleteCallback(uint id);
	public delegate bool TweenSetCallback(uint id, float curValue);

    public static SimpleTweener Instance = null;

    /// <summary>
    /// Cursor for Update's walk over externalContexts.
    /// </summary>
    private LinkedListNode<Context> extContextPtr = null;

    private class Context
    {
        private class Target
        {
            public uint id;

            TweenCompleteCallback doneCallback;
            TweenSetCallback extCallback;

            public bool noBlock;
            bool useAvgDTime;

            float current;
            float speed;
            float end;
            public float timeLeft;
            float timeLimit;

            public Target()
            {
            }
            /// <summary>
            /// Speed is (end - start) / time, so current reaches end just as timeLeft reaches zero.
            /// For example, 0 to 10 over 2 s gives speed 5, and a 0.5 s tick leaves 2.5 with 1.5 s
            /// left. A zero time gives a non-finite speed, but the first tick still snaps current
            /// to end.
            /// </summary>
            public static Target Create(uint id, float start, float end, float time, TweenCompleteCallback doneCallback, TweenSetCallback extCallback, bool noBlock, bool useAvgDTime)
            {
                var target = new Target();

                target.id = id;

                target.current = start;
                target.speed = (end - start) / time;
                target.end = end;

                target.timeLimit = target.timeLeft = time;

                target.doneCallback = doneCallback;
                target.extCallback = extCallback;
                target.noBlock = noBlock;
                target.useAvgDTime = useAvgDTime;

                return target;
            }
            /// <summary>
            /// Without resetStart the running value is kept. Without resetTime the remaining time
            /// keeps its share of the total: timeLimit 2, timeLeft 0.5 and newTime 4 give timeLeft
            /// 1 and timeLimit 4.
            /// </summary>
            public void Replace(TweenCompleteCallback newDoneCallback, TweenSetCallback newExtCallback, float newTime, float newStart, float newEnd, bool newNoBlock, bool newUseAvgDTime, bool resetStart, bool resetTime)
            {
                doneCallback = newDoneCallback;
                extCallback = newExtCallback;

                if (resetStart)
                    current = newStart;
                if (resetTime)
                    timeLimit = timeLeft = newTime;
                else
                {
                    timeLeft *= newTime / timeLimit;
                    timeLimit = newTime;
                }

                // Speed is recomputed from wherever the value is now, so the tween still lands
                // exactly on newEnd when timeLeft runs out.
                speed = (newEnd - current) / timeLeft;
                end = newEnd;

                noBlock = newNoBlock;
                useAvgDTime = newUseAvgDTime;
            }

            public void ExecDoneCallback()
            {
                if (doneCallback != null)
                    doneCallback(id);
            }

            /// <summary>
            /// Advances by the frame delta, using the averaged delta when useAvgDTime is set.
            /// Returns true when the time has run out or when extCallback returns true. An early
            /// stop from the callback leaves the value where it is, without snapping it to end.
            /// </summary>
            public bool Tick()
            {
                float curTime = useAvgDTime ? PerformanceManager.Instance.AvgDeltaTime : PerformanceManager.Instance.DeltaTime;

                timeLeft -= curTime;
                current += speed * curTime;

                bool doneStatus = false;

                if (timeLeft <= 0)
                {
                    timeLeft = 0;

                    doneStatus = true;

                    // Snapping to end removes any overshoot from the final step.
                    current = end;
                }

                // The set callback also runs on the finishing tick, where it receives end.
                if (extCallback != null && extCallback(id, current))
                {
                    doneStatus = true;
                }

                return doneStatus;
            }
        }

        /// <summary>
        /// Walk cursors for Tick; ptr is the target being ticked and nextPtr the one to move to.
        /// </summary>
        private LinkedListNode<Target> ptr = null;
        private LinkedListNode<Target> nextPtr = null;

        private LinkedList<Target> queue = new LinkedList<Target>();

        public Context()
        {
        }

        /// <summary>
        /// Ticks targets from the front and moves on only past noBlock ones, so the first blocking
        /// target is the last one advanced this frame. For example, with [A noBlock, B blocking,
        /// C], A and B are ticked and C waits until B is removed. Returns true when the queue ends
        /// up empty.
        /// </summary>
        public bool Tick()
        {
            if (queue.Count == 0)
                return true;

            ptr = queue.First;

            do
            {
                nextPtr = null;

                Target trg = ptr.Value;

                // The next node is read before a possible Remove, because removal detaches ptr and
                // its Next becomes unusable.
                if (trg.noBlock)
                    nextPtr = ptr.Next;

                if (trg.Tick())
                {
                    // The target is removed before its done callback runs, so a callback that
                    // tweens the same id queues a fresh target instead of updating the finished
                    // one.
                    queue.Remove(ptr);
                    trg.ExecDoneCallback();
                }

                ptr = nextPtr;
            }
            while (ptr != null);

            if (queue.Count == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Drops every target without firing done callbacks. Returns itself so DestroyContext can
        /// clear and unlink the context in one expression.
        /// </summary>
        public Context Destroy()
        {
            queue.Clear();

            return this;
        }

        /// <summary>
        /// True for any queued target with this id, whether it is running or still waiting behind a
        /// blocking one.
        /// </summary>
        public bool CheckTweenStatus(uint id)
        {
            var curNode = queue.First;

            while (curNode != null)
            {
                if (curNode.Value.id == id)
                    return true;

                curNode = curNode.Next;
            }

            return false;
        }
        /// <summary>
        /// Returns -1 when no target has the id. A target still waiting behind a blocking one
        /// reports its full time, since it has not been ticked.
        /// </summary>
        public float TweenTimeLeft(uint id)
        {
            var curNode = queue.First;

            while (curNode != null)
            {
                if (curNode.Value.id == id)
                    return curNode.Value.timeLeft;

                curNode = curNode.Next;
            }

            return -1;
        }

        /// <summary>
        /// Searches back from the tail, stepping over noBlock targets, and stops at the first
        /// blocking one, which is still checked. A match found this way is updated through Replace;
        /// otherwise a new target is appended. For example, with [X id 1 blocking, Y id 2 noBlock],
        /// tweening id 1 updates X. With [X id 1, Z id 3 blocking], a second id 1 target is added
        /// after Z.
        /// </summary>
        public void Tween(uint id, float start, float end, float time, TweenCompleteCallback doneCallback, TweenSetCallback extCallback, bool noBlock, bool useAvgDTime, bool resetStart, bool resetTime)
        {
            var curNode = queue.Count > 0 ? queue.Last : null;

            var foundNode = false;
            while (curNode != null)
            {
                if (curNode.Value.id == id)
                    foundNode = true;

            	if (!foundNode && curNode.Value.noBlock)
            	    curNode = curNode.Previous;
                else
                    break;
            }

            if (!foundNode)
            {
                var target = Target.Create(id, start, end, time, doneCallback, extCallback, noBlock, useAvgDTime);

                queue.AddLast(target);
            }
            else
            {
                curNode.Value.Replace(doneCallback, extCallback, time, start, end, noBlock, useAvgDTime, resetStart, resetTime);
            }
        }

        public void Terminate(uint id, bool sendDoneCallback)
        {
            // The queue is copied first so removals do not disturb the iteration. Every target
            // with the id is removed, and each one fires its done callback when asked.
            var queueArray = new Target[queue.Count];
            queue.CopyTo(queueArray, 0);

            for (var i = 0; i < queueArray.Length; ++i)
            {
                if (queueArray[i].id == id)
                {
                    queue.Remove(queueArray[i]);
                    
                    if (sendDoneCallback)
                        queueArray[i].ExecDoneCallback();
                }
            }
        }
    }

    /// <summary>
    /// Used whenever a caller passes a null context; the transition handlers clear it.
    /// </summary>
    Context defaultContext = new Context();
    /// <summary>
    /// Contexts handed out by CreateContext; each is ticked every frame until DestroyContext
    /// unlinks it.
    /// </summary>
    LinkedList<Context> externalContexts = new LinkedList<Context>();

    #region UNITY_METHODS
    /// <summary>
    /// Only the live instance unregisters. Duplicates are destroyed in Awake, before their Start
    /// could register them.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;

            if (SceneEventProcessor.Instance != null)
                SceneEventProcessor.Instance.RemoveEventsReceiver(this);

            if (CloseupEventProcessor.Instance != null)
                CloseupEventProcessor.Instance.RemoveEventsReceiver(this);
        }
    }

    void Awake()
    {
        // A second copy removes itself at once, so Instance keeps the first one.
        if (Instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        if (SceneEventProcessor.Instance != null)
            SceneEventProcessor.Instance.AddEventsReceiver(this);

        if (CloseupEventProcessor.Instance != null)
            CloseupEventProcessor.Instance.AddEventsReceiver(this);

        // Update stays off until the first Tween call turns it on.
        enabled = false;
    }
	#endregion

    /// <summary>
    /// Only the default context is cleared, and no done callbacks fire; external contexts keep
    /// running.
    /// </summary>
    public void OnSceneTransitionComplete(bool isFadeIn)
    {
        if (isFadeIn)
            defaultContext.Destroy();
    }
	public void OnSceneTransitionBegin(bool isFadeIn)
	{
	}

	public void OnCloseupTransitionComplete(bool isPopIn)
	{
        if (!isPopIn)
        	defaultContext.Destroy();
	}
	public void OnCloseupTransitionBegin(bool isPopIn)
	{
	}

    /// <summary>
    /// The context comes back as an opaque handle to pass as the context argument. Passing any
    /// other object type to these methods throws InvalidCastException.
    /// </summary>
    public object CreateContext()
    {
        return externalContexts.AddLast(new Context()).Value;
    }
    public void DestroyContext(object context)
    {
        externalContexts.Remove(((Context)context).Destroy());
    }

    public bool CheckTweenStatus(uint id, object context = null)
    {
        var ctx = (context == null) ? defaultContext : (Context)context;

        return ctx.CheckTweenStatus(id);
    }
    public float TweenTimeLeft(uint id, object context = null)
    {
        var ctx = (context == null) ? defaultContext : (Context)context;

        return ctx.TweenTimeLeft(id);
    }

    public void Tween(uint id, float start, float end, float time, bool noBlock, bool useAvgDTime, TweenCompleteCallback doneCallback = null, TweenSetCallback extCallback = null, bool resetStart = false, bool resetTime = false, object context = null)
    {
        var ctx = (context == null) ? defaultContext : (Context)context;

        ctx.Tween(id, start, end, time, doneCallback, extCallback, noBlock, useAvgDTime, resetStart, resetTime);

        // Wakes Update, which turns itself off on a frame where every queue is empty.
        enabled = true;
    }
    public void Terminate(uint id, bool sendDoneCallback, object context = null)
    {
        var ctx = (context == null) ? defaultContext : (Context)context;

        ctx.Terminate(id, sendDoneCallback);
    }

    /// <summary>
    /// Ticks the default context, then each external one, and disables itself only if every queue
    /// came back empty.
    /// </summary>
    void Update()
    {
        var emptyStatus = true;

        if (!defaultContext.Tick())
            emptyStatus = false;

        extContextPtr = externalContexts.First;
        while (extContextPtr != null)
        {
            if (!extContextPtr.Value.Tick())
                emptyStatus = false;

            extContextPtr = extContextPtr.Next;
        }

        if (emptyStatus)
            enabled = false;
    }
}
