/*
 * Pools reusable objects of type T in a FIFO queue guarded by a lock. AcquireObject hands out a
 * queued object after ResetObject, or a fresh one from CreateObject when the queue is empty, and
 * ReleaseObject queues it again.
 */
using System;

using System.Collections.Generic;

namespace Xceed.SSH.Core
{
  public abstract class ObjectCache<T> : IDisposable where T : class
  {
    public ObjectCache()
    {
      m_lock = new Object();
    }

    ~ObjectCache()
    {
      this.Dispose(false);
    }
     
    #region IDisposable Implementation

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    /// <summary>
    /// Only objects sitting in the queue are disposed; ones acquired and not yet released are not
    /// tracked. The finalizer passes false, so that path does nothing.
    /// </summary>
    protected virtual void Dispose(bool explicitDispose)
    {
      if (explicitDispose)
      {
        lock(m_lock)
        {
          foreach(T obj in m_objects)
          {
            IDisposable objIDisposable = ToIDisposable(obj);
            if (objIDisposable != null)
              objIDisposable.Dispose();
          }

          m_objects.Clear();
        }
      }
    }
    
    public T AcquireObject()
    {
      T retVal = default(T);

      lock(m_lock)
      {
        if (m_objects.Count > 0)
          retVal = m_objects.Dequeue();
      }

      // Reset runs outside the lock and only on reused objects; new objects from CreateObject skip
      // it.
      if (retVal != null)
        ResetObject(retVal);
      else
        retVal = CreateObject();
      
      return retVal;
    }

    public void ReleaseObject(T obj)
    {
      // Null is ignored, so the queue never holds null.
      if (obj == null)
        return;

      lock(m_lock)
      {
        m_objects.Enqueue(obj);
      }
    }

    protected abstract T CreateObject();
    protected virtual void ResetObject(T obj)
    {
    }

    /// <summary>
    /// A null result means the object is skipped during disposal.
    /// </summary>
    protected virtual IDisposable ToIDisposable(T obj)
    {
      return (obj as IDisposable);
    }

    private Object m_lock = new Object();
    private Queue<T> m_objects = new Queue<T>();
  }
}
