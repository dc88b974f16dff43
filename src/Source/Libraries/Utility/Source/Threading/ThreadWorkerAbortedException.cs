/*
 * Thrown by AbortExecution; its message is the worker's name.
 */
using System;

namespace TrackIt.Utility.Threading
{
  internal sealed class ThreadWorkerAbortedException : Exception
  {

    public ThreadWorkerAbortedException(String workerName)
      : base(workerName)
    {
    }
  }
}
