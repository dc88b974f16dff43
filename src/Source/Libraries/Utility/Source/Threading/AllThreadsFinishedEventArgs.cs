/*
 * Event data for AllWorkerThreadsFinishedEvent, wrapping the per-worker finish arguments collected
 * once the finished count reaches the collection's worker count.
 */
using System;

namespace TrackIt.Utility.Threading
{
  public sealed class AllThreadsFinishedEventArgs : EventArgs
  {
    private AllThreadsFinishedEventArgsCollection _workersEventArgs;

    internal AllThreadsFinishedEventArgs(AllThreadsFinishedEventArgsCollection eventArgs)
    {
      _workersEventArgs = eventArgs;
    }

    public AllThreadsFinishedEventArgsCollection WorkersEventArgs
    {
      get { return _workersEventArgs; }
    }
  }
}
