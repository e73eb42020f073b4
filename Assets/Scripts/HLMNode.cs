/*
 * Implements a node of a hierarchical lock tree built on the GameObject hierarchy. A node counts
 * as locked when its own flag is set, its counter is positive, any object holds it, or any direct
 * HLM child is locked. Lock changes notify registered receivers with per-source events and, when
 * the node's own lock turns on or off, with NodeLocked or NodeUnlocked. The first node without an
 * HLM parent to run Awake becomes the static root, and other parentless nodes hand themselves to
 * the HLMPort with the same ID, which forwards calls to them.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

public class HLMNode : HLMNodeBase
{
    public bool autoConnect = true; // Если True автоматически подсоединяемся к порту с нашим ID

    /// <summary>
    /// Objects currently holding the lock; being a set, locking twice with the same object counts
    /// once.
    /// </summary>
    private HashSet<object> lockedObjects = new HashSet<object>();

    /// <summary>
    /// Direct children, found on first read and reused while childrenCacheValid stays true.
    /// </summary>
    private HLMNodeBase[] cachedChildren = null;
    private bool childrenCacheValid = false;

    private int lockCounter = 0; // Если < 0 то учитывется как 0
    private bool _isLocked = false; // Признак блочности сам по себе
    private HashSet<IHLMEventsReceiver> eventReceivers = null; // Получатели событий узла

    public override HLMNodeBase[] children
    {
        get
        {
            if (!childrenCacheValid)
            {
                // Ищем непосредственных детей среди всех потомков
                List<HLMNodeBase> nodeList = new List<HLMNodeBase>();
                // The search includes inactive objects and the node itself; the parent test keeps
                // only direct children, so grandchildren are reached through their own parents.
                HLMNodeBase[] childs = this.GetComponentsInChildren<HLMNodeBase>(true);
                if (childs != null)
                {
                    for (int i = 0; i < childs.Length; ++i)
                        if (childs[i].transform.parent == this.transform)
                            nodeList.Add(childs[i]);
                }
                cachedChildren = nodeList.ToArray();
                if (cachedChildren == null)
                    cachedChildren = new HLMNodeBase[0];

                childrenCacheValid = true;
            }

            return cachedChildren;
        }
    }

    protected override void Awake()
    {
        // A node becomes the static root only if no root is set yet and it has no HLM parent.
        if (rootNode == null)
        {
            if (transform.parent == null || transform.parent.GetComponent<HLMNodeBase>() == null)
                rootNode = this;
        }
    }

    protected override void OnEnable()
    {
        // A non-root node with no HLM parent attaches to the registered port with its ID;
        // HLMPort.Attach does nothing and returns false if no such port is registered yet.
        if (autoConnect && rootNode != this)
        {
            HLMNodeBase parentNode = transform.parent == null ? null : transform.parent.GetComponent<HLMNodeBase>();
            if (parentNode == null && rootNode != this)
                HLMPort.Attach(this);
        }
    }

    protected override void OnDisable()
    {
        // The root clears the static reference; other parentless nodes detach from their port,
        // which clears its target only if it still points at this node.
        if (rootNode == this)
            rootNode = null;
        else if (autoConnect)
        {
            HLMNodeBase parentNode = transform.parent == null ? null : transform.parent.GetComponent<HLMNodeBase>();
            if (parentNode == null && rootNode != this)
                HLMPort.Detach(this);
        }
    }
    
    // Если = 0, то нода не заблочена. Если > 0, то нода считаеться заблоченой
    public override int LockCounter
    {
        // lockCounter can fall below zero after extra DecrLockCounter calls; such values are
        // reported as 0.
        get { return lockCounter < 0 ? 0 : lockCounter; } 
    }
    
    // Если при получении вернет True, то вся ветка заблочена
    public override bool IsLocked
    {
        get
        {
            // Children are checked first, so a locked descendant anywhere in the branch makes this
            // node locked.
            for (int i = 0; i < children.Length; ++i)
                if (children[i].IsLocked)
                    return true;
            
            if (lockCounter > 0)
                return true;

            if (lockedObjects.Count > 0)
                return true;

            return _isLocked;
        }
        set
        {
            // NodeLocked or NodeUnlocked is sent only when the flag really changes and no object
            // or counter also locks the node; otherwise the flag changes silently. Children are
            // not considered here.
            if (_isLocked == true && value == false && lockedObjects.Count == 0 && lockCounter <= 0)
            {
                _isLocked = value;
                SendEvents(NodeEventType.NodeUnlocked, null);
            } else if (_isLocked == false && value == true && lockedObjects.Count == 0 && lockCounter <= 0)
            {
                _isLocked = value;
                SendEvents(NodeEventType.NodeLocked, null);
            } else
                _isLocked = value;
        }
    }

    // Блокирует узел указанным объектом
    public override void LockObject(object obj)
    {
	    // ObjectLocked is sent for each new holder, and NodeLocked only when this holder is the
	    // first source of the node's own lock.
	    if (!lockedObjects.Contains(obj))
	    {
	        lockedObjects.Add(obj);
	        SendEvents(NodeEventType.ObjectLocked, obj);

	        if (lockedObjects.Count == 1 && !_isLocked && lockCounter <= 0)
	            SendEvents(NodeEventType.NodeLocked, null);
	    }
    }

    // Снимает блокировку указанным объектом
    public override void UnlockObject(object obj)
    {
	    // Unknown objects are ignored; NodeUnlocked fires when the last holder leaves and neither
	    // the flag nor the counter still locks the node.
	    if (lockedObjects.Contains(obj))
	    {
            lockedObjects.Remove(obj);
            SendEvents(NodeEventType.ObjectUnlocked, obj);

            if (lockedObjects.Count == 0 && !_isLocked && lockCounter <= 0)
                SendEvents(NodeEventType.NodeUnlocked, null);
	    }
    }

    // Увеличивает счетчик на единицу
    public override void IncrLockCounter()
    {
        // A negative counter is reset to 0 first, so one increment always locks: -2 becomes 1, not
        // -1.
        if (lockCounter < 0)
            lockCounter = 0;
        
        ++lockCounter;
        SendEvents(NodeEventType.CounterIncr, lockCounter);
        
        if (lockCounter == 1 && lockedObjects.Count == 0 && !_isLocked)
            SendEvents(NodeEventType.NodeLocked, null);
    }
    
    // Уменьшает счетчик на единицу
    public override void DecrLockCounter()
    {
        // Not clamped: decrementing at 0 gives -1 and sends CounterDecr but no NodeUnlocked, which
        // fires only on the step from 1 to 0.
        --lockCounter;
        SendEvents(NodeEventType.CounterDecr, lockCounter);
        
        if (lockCounter == 0 && lockedObjects.Count == 0 && !_isLocked)
            SendEvents(NodeEventType.NodeUnlocked, null);
    }

    // Обходит ветку для сбора статистики
    public override void GetStats()
    {
        GetStats(0);
    }

    // обертка для отступов
    public override void GetStats(int depth)
    {
        StringBuilder indentString = new StringBuilder(128);
        for (int i = 0; i < depth; ++i)
            indentString.Append("  ");

        // Visits the branch depth-first, passing depth+1 to each child.
        for (int i = 0; i < children.Length; ++i)
            children[i].GetStats(depth + 1);
    }

    // Обертка для передачи значения счетчика
    void SendEvents(NodeEventType eventType, int counter)
    {
        // Returns before boxing the counter when nobody is listening.
        if (eventReceivers == null || eventReceivers.Count == 0)
            return;

        SendEvents(eventType, (object)counter);
    }

    // Посылает собраные события всем получателям по очереди, уведомляет их. !!! только внутренний вызов !!!
    protected override void SendEvents(NodeEventType eventType, object info)
    {
        if (eventReceivers == null || eventReceivers.Count == 0)
            return;

        // Receivers are copied first, so a receiver may add or remove receivers inside OnNodeEvent
        // without breaking the loop.
        IHLMEventsReceiver[] eventReceiversCache = new IHLMEventsReceiver[eventReceivers.Count];
        eventReceivers.CopyTo(eventReceiversCache);
        for (int i = 0; i < eventReceiversCache.Length; ++i)
            eventReceiversCache[i].OnNodeEvent(this, eventType, info);
    }

    // Добавляет сток событий. Если не существовало списка событий, создает его
    public override void AddEventsReceiver(IHLMEventsReceiver receiver)
    {
        if (eventReceivers == null)
            eventReceivers = new HashSet<IHLMEventsReceiver>();

        eventReceivers.Add(receiver);
    }

    // Удаляет сток событий. Если не существовало списка событий, создает его
    public override void RemoveEventsReceiver(IHLMEventsReceiver receiver)
    {
        if (eventReceivers == null)
            eventReceivers = new HashSet<IHLMEventsReceiver>();
        
        eventReceivers.Remove(receiver);
    }
}
