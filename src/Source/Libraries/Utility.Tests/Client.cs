using System;
using System.Threading;
using TrackIt.Utility.Threading;

namespace TrackIt.Utility.Tests
{
  /// <summary>
  /// Test client: records where and with which worker it ran, runs the test's body, then computes its result.
  /// </summary>
  internal sealed class Client : IThreadable
  {
    private Action<ThreadWorker> _body;

    public ThreadWorker Worker;
    public Thread       Thread;
    public Boolean      IsBackground;
    public Boolean      IsThreadPoolThread;
    public String       Result;

    public Client(Action<ThreadWorker> body = null)
    {
      _body = body;
    }

    public void Run(ThreadWorker threadWorker)
    {
      Worker             = threadWorker;
      // Captured before the body runs, so tests see it even if the body throws.
      Thread             = Thread.CurrentThread;
      IsBackground       = Thread.IsBackground;
      IsThreadPoolThread = Thread.IsThreadPoolThread;
      if (_body != null)
      {
        _body(threadWorker);
      }
      // Set only when the body returns, so tests expect null after an abort or failure.
      Result = threadWorker.Name + " done";
    }
  }
}
