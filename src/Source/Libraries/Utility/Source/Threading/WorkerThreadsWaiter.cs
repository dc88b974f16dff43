using System;
using System.Threading;

namespace TrackIt.Utility.Threading
{
  /// <summary>
  /// Collects finished events from one ThreadWorkerCollection and raises the collection event once
  /// every worker has reported.
  /// </summary>
  internal sealed class WorkerThreadsWaiter
  {
    #region Fields
    private WaitHandle[] _waitHandle   = new WaitHandle[1];
    private AutoResetEvent _awake = new AutoResetEvent(false);
    private ThreadWorkerCollection _workers;
    private AllThreadsFinishedEventArgsCollection _eventArgsCollection = new AllThreadsFinishedEventArgsCollection();
    #endregion

    public ThreadWorkerCollection Workers
    {
      get { return _workers; }
      set { _workers = value; }
    }
    #region WaitHandle helpers
    public void Start(Object callArg)
    {
      // Let the main thread wait on behalf of the 
      // thread that queued us. IOCP (system managed)
      // tracks a given number of pooled threads that 
      // not any one of us is ever to take over, therefore,
      // to avoid pool starvation each one of us should just live
      // until we have finished our job.

      _waitHandle[0] = _awake;
      // Keeps one pool thread blocked until the last worker reports.
      WaitHandle.WaitAll(_waitHandle);
    }

    public void OnSingleWorkerThreadFinished(Object sender, ThreadFinishedEventArgs args)
    {
      // Handlers arrive from different worker threads at the same time; the lock keeps the add and
      // the count check together.
      lock (_eventArgsCollection)
      {
        _eventArgsCollection.Add(args);

        // The count includes every slot of Workers, null entries too. The event fires when the add
        // makes the two counts equal.
        if (_eventArgsCollection.Count == Workers.Count)
        {
          // Create and notify main thread, done done done!
          AllThreadsFinishedEventArgs eventArgs = new AllThreadsFinishedEventArgs(_eventArgsCollection);
          _workers.NotifyAllThreadsFinished(eventArgs);
          _awake.Set();
        }
      }
    }
    #endregion
  }
}
