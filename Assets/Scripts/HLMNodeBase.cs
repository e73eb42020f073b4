using UnityEngine;

///
/// HLMNodeBase - Базовый класс для элемента Hierarchical Lock Machine (МЕТА УЗЕЛ)
///
/// Предоставляет возможность устанавливать механизм блокировки между игровыми объектами
/// так, чтоб если игровой объект был залочен, то все игровые объекты сгенерированные ниже по иерархии
/// - автоматически залочились
///
public abstract class HLMNodeBase : MonoBehaviour
{
    public enum NodeEventType
    {
	    NodeLocked,
	    NodeUnlocked,
	    CounterIncr,
	    CounterDecr,
	    ObjectLocked,
	    ObjectUnlocked
    }

    /// <summary>
    /// One root is shared by all nodes and ports. The first parentless node or port to wake claims
    /// it, and it is cleared when that object is disabled.
    /// </summary>
    public static HLMNodeBase rootNode = null;

    // Если = 0, то нода не заблочена. Если > 0, то нода считаеться заблоченой
    public abstract int LockCounter
    {
        get;
    }

    // Если при получении вернет True, то вся ветка заблочена
    public abstract bool IsLocked 
    {
        get;
        set;
    }

    // Увеличивает счетчик на единицу
    public abstract void IncrLockCounter();

    // Уменьшает счетчик на единицу
    public abstract void DecrLockCounter();

    // Блокирует узел указанным объектом
    public abstract void LockObject(object obj);

    // Покидает критическую секцию,  однако не рекурсивно, т.е. отменить блокировку.
    public abstract void UnlockObject(object obj);

    // Получает список детей
    public abstract HLMNodeBase[] children    
    {
        get;
    }

    // Посылает собраные события всем получателям по очереди, уведомляет их. !!! только внутренний вызов !!!
    protected abstract void SendEvents(NodeEventType eventType, object info);

    // Добавляет сток событий. Если не существовало списка событий, создает его
    public abstract void AddEventsReceiver(IHLMEventsReceiver receiver);

    // Удаляет сток событий. Если не существовало списка событий, создает его
    public abstract void RemoveEventsReceiver(IHLMEventsReceiver receiver);

    // Обходит ветку для сбора статистики
    public abstract void GetStats();
    public abstract void GetStats(int depth);

    /// служебные реализации ///
    public virtual string ID { get { return gameObject.name.ToUpper(); } }

    /// <summary>
    /// The lookup ignores case because both sides are upper-cased. It returns null when no root is
    /// set, and a null id throws.
    /// </summary>
    public static HLMNodeBase FindNode(string id)
    {
        if (rootNode == null)
            return null;

        return FindNode(id.ToUpper(), rootNode);
    }

    /// <summary>
    /// The search is depth-first and the first match wins, so with duplicate names the earliest one
    /// in child order is found. A port matches by its targetID, so the port is returned and it
    /// forwards calls to its target.
    /// </summary>
    private static HLMNodeBase FindNode(string id, HLMNodeBase start)
    {
        if (id == start.ID)
            return start;

        HLMNodeBase result = null;
        for (int j = 0; j < start.children.Length; ++j)
        {
            result = FindNode(id, start.children[j]);
            if (result != null)
                return result;
        }

        return null;
    }

    /// <summary>
    /// Each subclass decides for itself how it claims the root and registers with ports.
    /// </summary>
    protected abstract void Awake();
    protected abstract void OnEnable();
    protected abstract void OnDisable();
}
