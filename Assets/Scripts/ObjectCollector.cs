using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of game objects. A Collector hands out a pooled controller, set up again for the caller's
/// PARENT, or makes a new one; Flush (or the controller's FlushSelf) deactivates its object and
/// returns it to the pool. A pooled controller whose object was destroyed meanwhile is deleted.
/// </summary>
public abstract class ObjectCollector<PARENT>
{
    public abstract class Controller
    {
        public GameObject gameObject;
        internal System.Action flush;

        public virtual void SetupNew(PARENT parent)
        {
            gameObject = new GameObject();
        }

        public virtual void ReEnable(PARENT parent)
        {
            gameObject.SetActive(true);
        }

        public virtual void Delete()
        {
            if (gameObject != null)
                Object.Destroy(gameObject);
            gameObject = null;
        }

        public void FlushSelf()
        {
            flush();
        }
    }

    public class Collector<CTL> where CTL : Controller, new()
    {
        private Stack<CTL> pool = new Stack<CTL>();

        public CTL GetObject(PARENT parent)
        {
            while (pool.Count > 0)
            {
                CTL pooled = pool.Pop();
                if (pooled.gameObject != null)
                {
                    pooled.ReEnable(parent);
                    return pooled;
                }
                pooled.Delete();
            }

            CTL ctl = new CTL();
            ctl.flush = delegate { Flush(ctl); };
            ctl.SetupNew(parent);
            return ctl;
        }

        public void Flush(CTL ctl)
        {
            ctl.gameObject.SetActive(false);
            pool.Push(ctl);
        }
    }
}
