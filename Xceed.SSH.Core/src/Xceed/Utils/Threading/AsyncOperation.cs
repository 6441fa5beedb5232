#pragma warning disable 1573, 1591

using System;
using System.Threading;

namespace Xceed.Utils.Threading
{
  // It is the responsibility of the algorithms using AsyncOperation 
  // instances to call GC.SuppressFinalize(this) from within their 
  // Dispose() methods. 
  // 
  // Algorithm for implementation of IDisposable.Dispose: 
  // 
  // 1.  Dispose(bool manualDispose) must be called with manualDispose set to true. 
  // 1a. Call GC.SuppressFinalize(this) so that the finalizer of the 
  //     Object is not called - AFTER RETURNING from the call to Dispose(bool). 
  //                          ^
  // This activity must not be duplicated in Dispose(bool) because the finalizer should call Dispose(bool) too. 

  internal class AsyncOperation : IAsyncResult, IDisposable
  {
    #region Fields

    public AsyncCallback Callback;
    public object State;

    // the 'volatile' is necessary since 'm_completedSynchronously' only
    // becomes true immediately prior to 'm_completed' becoming true
    protected volatile bool m_completed;
    protected volatile bool m_completedSynchronously;
    protected bool m_disposed;

    #endregion

    #region Constructors

    public AsyncOperation()
      : this(false)
    {
    }

    public AsyncOperation(bool completed)
    {
      m_completed = completed;
    }

    #endregion

    #region Finalizer

    ~AsyncOperation()
    {
      Dispose(false);
    }

    #endregion

    #region Public Properties

    public object AsyncState
    {
      get
      {
        return State;
      }
    }

    public virtual WaitHandle AsyncWaitHandle
    {
      get
      {
        if (m_disposed)
          throw new ObjectDisposedException(GetType().FullName);

        return null;
      }
    }

    public virtual bool CompletedSynchronously
    {
      get
      {
        return m_completedSynchronously;
      }
      set
      {
        if (m_completedSynchronously != value)
        {
          m_completedSynchronously = value;

          if (value)
            OperationCompleted();
        }
      }
    }

    public bool IsCompleted
    {
      get
      {
        return m_completed;
      }
      set
      {
        m_completed = value;
      }
    }

    #endregion

    #region Public Methods

    public virtual void OperationCompleted()
    {
      m_completed = true;

      if (Callback != null)
        Callback(this);
    }

    public virtual void Reset()
    {
      if (m_disposed)
        throw new ObjectDisposedException(GetType().FullName);

      m_completed = false;
      m_completedSynchronously = false;
    }
    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion

    #region Protected Members

    protected virtual void Dispose(bool manualDispose)
    {
      if (!m_disposed)
      {
        Callback = null;
        State = null;

        // we always "complete" when disposing so any operation
        // waiting it doesn't stall indefinitely
        m_completed = true;
        m_completedSynchronously = true;

        m_disposed = true;
      }
    }

    #endregion
  }
}
