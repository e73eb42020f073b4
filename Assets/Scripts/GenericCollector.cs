/*
 * A stack-based object pool. GetObject reuses the most recently flushed object or makes a new one,
 * and FlushObject returns objects to the stack. Optional callbacks can replace the object when it
 * is created, handed out or flushed, and their return value is what gets stored or returned.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GenericCollector<T> where T: new() {
    public delegate T ObjectInitCallback(T obj);
    public delegate T ObjectGetCallback (T obj);
    public delegate T FlushCallback (T obj);

    ObjectInitCallback initCallback;
    ObjectGetCallback getCallback;
    FlushCallback flushCallback;
    Stack<T> inactiveObj = new Stack<T>();

    public GenericCollector(ObjectInitCallback init = null, ObjectGetCallback get = null, FlushCallback flush = null) {
        initCallback = init;
        flushCallback = flush;
        getCallback = get;
    }

    public T GetObject() {
        Stack<T> objPool = inactiveObj;
        // A pooled object skips the init callback and goes only through the get callback.
        if (objPool.Count > 0) {
            var obj = objPool.Pop();
            if (getCallback != null) {
                obj = getCallback.Invoke(obj);
            }
            return obj;
        } else {
            // For value types default(T) is non-null and is used as is. For reference types
            // default(T) is null, so a new instance is built.
            T obj = default(T) != null ? default(T) : new T();
            if (initCallback != null) {
                obj = initCallback.Invoke(obj);
            }
            if (getCallback != null) {
                obj = getCallback.Invoke(obj);
            } 
            return obj;
        }
    }

    public void FlushObject (T obj) {
        if (flushCallback != null) {
            // The flush callback's return value is what gets pushed, so it may substitute a
            // different object.
            obj = flushCallback.Invoke(obj);
        }
        inactiveObj.Push(obj);
    }
};
