using System.Collections.Generic;
using System.Text;
using UnityEngine;

///
/// HLMPort - Класс для обеспечения корректировки связей в иерархии объектов HLM
///
/// Предоставляет возможность переопределить связи в иерархии объектов HLM. Благодаря
/// связям ветки, по которым циркулируют вызовы - порты не блокируются и не активируются
///
public class HLMPort : HLMNodeBase
{
    // Идентификатор порта, для правильной установки связей
    public string targetID;
    // Цель порта
    HLMNodeBase target;
    // Врет для нас детей, которых нет
    HLMNodeBase[] emptyChildren = new HLMNodeBase[0];
    
    /// <summary>
    /// The registry is shared by all ports and keyed by the upper-cased targetID. Only one enabled
    /// port may exist per key.
    /// </summary>
    static Dictionary<string, HLMPort> ports = new Dictionary<string, HLMPort>();
    
    public override string ID
    {
        // The port reports its target's ID, so FindNode finds the port under the same name as the
        // node it stands in for.
        get { return targetID.ToUpper(); } 
    }

    public static HLMPort FindPort(string id)
    {
        id = id.ToUpper();
        if (ports.ContainsKey(id))
            return ports[id];
        else
            return null;
    }
    
    /// <summary>
    /// Attaching replaces any target the port already had. It returns false when no port with that
    /// ID is enabled, and nothing is queued for later.
    /// </summary>
    public static bool Attach(HLMNodeBase target)
    {
        if (!ports.ContainsKey(target.ID))
            return false;

        ports[target.ID].target = target;
        return true;
    }
    
    public static bool Detach(HLMNodeBase target)
    {
        if (!ports.ContainsKey(target.ID))
            return false;

        // The target is cleared only if this node is still the attached one, so an older node
        // being disabled cannot cut off a newer one.
        if (ports[target.ID].target == target)
            ports[target.ID].target = null;
        
        return true;
    }
    
    protected override void Awake()
    {
        if (rootNode == null)
        {
            if (transform.parent == null || transform.parent.GetComponent<HLMNodeBase>() == null)
                rootNode = this;
        }
    }

    protected override void OnEnable()
    {
        // Dictionary.Add throws if another enabled port has the same targetID. A null targetID
        // also throws here.
        ports.Add(targetID.ToUpper(), this);
    }

    protected override void OnDisable()
    {
        // The target is kept, so a port that is enabled again still forwards to its previous
        // target. Only this port's own entry is removed.
        HLMPort registered;
        if (ports.TryGetValue(targetID.ToUpper(), out registered) && registered == this)
            ports.Remove(targetID.ToUpper());
        
        if (rootNode == this)
            rootNode = null;
    }
    
    // Прикидываемся контейнером для нашей цели
    public override HLMNodeBase[] children
    {
        // The port lists its target's children rather than the target, so tree walks continue
        // below the target.
        get { return target == null ? emptyChildren : target.children; }
    }
    
    // Если = 0, то нода не заблочена. Если > 0, то нода считаеться заблоченой
    public override int LockCounter
    {
        // An unattached port reports a counter of 0, while IsLocked on the same port reports true.
        get { return target == null ? 0 : target.LockCounter; }
    }
    
    // Если при получении вернет True, то вся ветка заблочена
    public override bool IsLocked
    {
        // A port with no target reads as locked. Setting IsLocked on it is silently ignored.
        get { return target == null ? true : target.IsLocked; }
        set { if (target != null) target.IsLocked = value; }
    }
    
    // Увеличивает счетчик на единицу
    public override void IncrLockCounter()
    {
        if (target != null)
            target.IncrLockCounter();
    }
    
    // Уменьшает счетчик на единицу
    public override void DecrLockCounter()
    {
        if (target != null)
            target.DecrLockCounter();
    }
    
    // Блокирует цель указанным объектом
    public override void LockObject(object obj)
    {
	    // Locks sent while no target is attached are dropped. They are not applied when a target
	    // attaches later.
	    if (target != null)
	        target.LockObject(obj);
    }
    
    // Покидает критическую секцию,  однако не рекурсивно, т.е. отменить блокировку.
    public override void UnlockObject(object obj)
    {
	    if (target != null)
	        target.UnlockObject(obj);
    }

    // Обходит ветку цели для сбора статистики
    public override void GetStats()
    {
        GetStats(0);
    }
    
    public override void GetStats(int depth)
    {
        StringBuilder indentString = new StringBuilder(128);
        for (int i = 0; i < depth; ++i)
            indentString.Append("  ");
        
        if (target != null)
            target.GetStats(depth + 1);
    }

    // Ничего не делаем. Если цель пущена то пусть шлет, а мы созданные события лучше выбросим
    protected override void SendEvents(NodeEventType eventType, object info) {}
    
    // Добавляет сток событий. Если не существовало списка событий, создает его
    public override void AddEventsReceiver(IHLMEventsReceiver receiver)
    {
        // Receivers added while no target is attached are dropped and must be added again after
        // Attach.
        if (target != null)
            target.AddEventsReceiver(receiver);
    }
    
    // Удаляет сток событий. Если не существовало списка событий, создает его
    public override void RemoveEventsReceiver(IHLMEventsReceiver receiver)
    {
        if (target != null)
            target.RemoveEventsReceiver(receiver);
    }
}
