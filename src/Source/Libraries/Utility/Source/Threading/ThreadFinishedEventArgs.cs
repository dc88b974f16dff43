/*
 * Identifies the ThreadWorker that finished or aborted; WorkerThread creates one per run and
 * passes it to either event.
 */
using System;

namespace TrackIt.Utility.Threading
{
  public sealed class ThreadFinishedEventArgs : EventArgs
  {
    private ThreadWorker _worker;

    internal ThreadFinishedEventArgs(ThreadWorker worker)
    {
      _worker = worker;
    }

    public ThreadWorker Worker
    {
      get { return _worker; }
    }
  }
}
