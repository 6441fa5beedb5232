#pragma warning disable 1573, 1591

using System;
using System.Threading;

namespace Xceed.Utils.Threading
{
  // It is the responsibility of the algorithms using AsyncOperation
  // instances to call GC.SuppressFinalize(this) from within their
  // Dispose() methods.

  // Algorithm for implementation of IDisposable.Dispose:

  // 1. Dispose(bool manualDispose) must be called with manualDispose
  //    — by the finalizer an earlier call as well as by the algorithm
  //    the IDisposable is implemented for.
  // 1a. Call GC.SuppressFinalize(this) so that the finalizer of the
  //     Object is not called - AFTER RETURNING from the call to
  //     Dispose() (so including Dispose(bool)).
  //                            ^
  // This activity must not be duplicated in Dispose(bool) because 
  // the finalizer should call Dispose(bool) too.

  internal class EventAsyncOperation : AsyncOperation
  {
    #region Fields

    private object m_lock;
    protected volatile ManualResetEvent m_event;

    #endregion

    #region Constructors

    public EventAsyncOperation()
      : this(false, false)
    {
    }

    public EventAsyncOperation(bool completed)
      : this(completed, false)
    {
    }

    public EventAsyncOperation(bool completed, bool createAsyncWaitHandle)
      : base(completed)
    {
      m_lock = new object();

      if (createAsyncWaitHandle)
      {
        m_event = new ManualResetEvent(m_completed);
      }
    }

    #endregion

    #region Public Properties

    public override WaitHandle AsyncWaitHandle
    {
      get
      {
        // use the 'Double-checked locking' pattern to lazily create
        // the ManualResetEvent (used also by Pulse())
        if (m_event == null)
        {
          lock (m_lock)
          {
            if (m_event == null)
            {
              m_event = new ManualResetEvent(false);

              // we need to set this 'manually' since 'm_completed' might have
              // been set to true already (bulShortly after creation, meaning
              // our event won't be set but we would still have been 'completed'
              if (m_completed)
                m_event.Set();
            }
          }
        }

        return m_event;
      }
    }

    #endregion

    #region Public Methods

    public override void OperationCompleted()
    {
      base.OperationCompleted();

      // for the same reason as above (the 'double-checked locking'),
      // no need to lock to verify 'm_event' for null
      if (m_event != null)
      {
        lock (m_lock)
        {
          if (m_event != null)
            m_event.Set();
        }
      }
    }

    public override void Reset()
    {
      base.Reset();

      if (m_event != null)
      {
        lock (m_lock)
        {
          if (m_event != null)
            m_event.Reset();
        }
      }
    }

    #endregion

    #region Protected Members

    protected override void Dispose(bool manualDispose)
    {
      if (!m_disposed)
      {
        if (manualDispose && m_event != null)
        {
          lock (m_lock)
          {
            if (m_event != null)
              m_event.Close();

            m_event = null;
          }
        }
      }

      base.Dispose(manualDispose);
    }

    #endregion
  }
}
