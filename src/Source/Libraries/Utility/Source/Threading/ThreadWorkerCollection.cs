/*
 * A worker list that can be started together on dedicated or pooled threads, returning one wait
 * handle per non-null worker. ThreadingHelper subscribes a shared waiter to each worker's finished
 * event, and when the number of finished reports equals Count, the waiter raises
 * AllWorkerThreadsFinishedEvent on the last worker's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TrackIt.Utility.Threading
{
  public sealed class ThreadWorkerCollection : List<ThreadWorker>
  {
    #region Methods
    /// <summary>
    /// The returned array has Count slots, and null entries are skipped; for example, three entries
    /// with one null give two handles followed by one null slot.
    /// </summary>
    public WaitHandle[] StartThreads()
    {
      return ThreadingHelper.StartThreads(this);
    }
    /// <summary>
    /// Same as StartThreads but on pool threads, without the name, priority, apartment or
    /// background settings.
    /// </summary>
    public WaitHandle[] StartPooledThreads()
    {
      return ThreadingHelper.StartPooledThreads(this);
    }
    #endregion

    #region Events (AllWorkerThreadsFinishedEvent)
    private EventHandler<AllThreadsFinishedEventArgs> _allWorkerThreadsFinishedEvent;
    public event EventHandler<AllThreadsFinishedEventArgs> AllWorkerThreadsFinishedEvent
    {
      add
      {
        EventHandler<AllThreadsFinishedEventArgs> current = _allWorkerThreadsFinishedEvent;
        EventHandler<AllThreadsFinishedEventArgs> assumed;
        do
        {
          assumed = current;
          EventHandler<AllThreadsFinishedEventArgs> combined = (EventHandler<AllThreadsFinishedEventArgs>)Delegate.Combine(assumed, value);
          current = Interlocked.CompareExchange(ref _allWorkerThreadsFinishedEvent, combined, assumed);
        }
        while (current != assumed);
      }
      remove
      {
        EventHandler<AllThreadsFinishedEventArgs> current = _allWorkerThreadsFinishedEvent;
        EventHandler<AllThreadsFinishedEventArgs> assumed;
        do
        {
          assumed = current;
          EventHandler<AllThreadsFinishedEventArgs> remaining = (EventHandler<AllThreadsFinishedEventArgs>)Delegate.Remove(assumed, value);
          current = Interlocked.CompareExchange(ref _allWorkerThreadsFinishedEvent, remaining, assumed);
        }
        while (current != assumed);
      }
    }
    /// <summary>
    /// The waiter calls this on whichever worker thread reported last.
    /// </summary>
    public void NotifyAllThreadsFinished(AllThreadsFinishedEventArgs args)
    {
      if (_allWorkerThreadsFinishedEvent != null)
      {
        _allWorkerThreadsFinishedEvent(this, args);
      }
    }
    #endregion
  }
}
