/*
 * Exercises one thread worker through each start mode and each way it can stop: dedicated, pooled,
 * BackgroundWorker and WinForms timer starts, cooperative abort, forced termination, startup delay
 * and a throwing client. Workers are built by a helper that counts finished and aborted events in
 * instance fields, and xUnit creates a new instance for each test, so both counts start at zero.
 * Every test waits, with a ten-second limit, on the handles its start call returns.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TrackIt.Utility.Threading;
using Xunit;
using ThreadState = System.Threading.ThreadState;

namespace TrackIt.Utility.Tests
{
  public class ThreadWorkerTests
  {
    private const Int32 Timeout = 10000;

    private Int32 _finished;
    private Int32 _aborted;

    /// <summary>
    /// Both handlers are attached before any start call, so no event the worker raises is missed,
    /// and Interlocked keeps the counts correct when handlers run off the test thread.
    /// </summary>
    private ThreadWorker CreateWorker(String name, Client client)
    {
      ThreadWorker worker = new ThreadWorker(name, client);
      worker.WorkerThreadFinishedEvent += (sender, args) => Interlocked.Increment(ref _finished);
      worker.WorkerThreadAbortedEvent  += (sender, args) => Interlocked.Increment(ref _aborted);
      return worker;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StartThreadRunsClientOnADedicatedThread(Boolean background)
    {
      Client client = new Client();
      ThreadWorker worker = CreateWorker("dedicated", client);

      // StartThread(true) is expected to give a background thread and the parameterless form a
      // foreground one, as checked against client.IsBackground below.
      WaitHandle[] waits = background ? worker.StartThread(true) : worker.StartThread();

      Assert.True(WaitHandle.WaitAll(waits, Timeout));
      Assert.Same(worker, client.Worker);
      Assert.Equal("dedicated done", client.Result);
      Assert.NotSame(Thread.CurrentThread, client.Thread);
      Assert.False(client.IsThreadPoolThread);
      Assert.Equal(background, client.IsBackground);
      Assert.Equal(ThreadState.Stopped, worker.State);
      Assert.Equal(1, _finished);
    }

    [Fact]
    public void StartPooledThreadRunsClientOnThePool()
    {
      Client client = new Client();
      ThreadWorker worker = CreateWorker("pooled", client);

      Assert.True(WaitHandle.WaitAll(worker.StartPooledThread(), Timeout));
      Assert.True(client.IsThreadPoolThread);
      Assert.Equal("pooled done", client.Result);
      Assert.Equal(ThreadState.Stopped, worker.State);
      Assert.Equal(1, _finished);
    }

    [Fact]
    public void StartWindowsBackgroundThreadRunsClientThroughABackgroundWorker()
    {
      Boolean throughBackgroundWorker = false;
      // The body searches its own call stack for a method declared on BackgroundWorker, which
      // finds one only when a BackgroundWorker is among its callers.
      Client client = new Client(w => throughBackgroundWorker = new StackTrace().GetFrames()
        .Any(frame => frame.GetMethod().DeclaringType == typeof(BackgroundWorker)));
      ThreadWorker worker = CreateWorker("background", client);

      Assert.True(WaitHandle.WaitAll(worker.StartWindowsBackgroundThread(), Timeout));
      Assert.True(throughBackgroundWorker);
      Assert.Equal("background done", client.Result);
      Assert.Equal(1, _finished);
    }

    [Fact]
    public void StartWindowsTimerThreadRunsClientLaterOnTheMessageLoopThread()
    {
      Boolean startReturned = false;
      Boolean ranAfterStartReturned = false;
      // The body records whether the start call had already returned, then ends the message loop
      // so that the loop thread exits and Join succeeds.
      Client client = new Client(w => { ranAfterStartReturned = startReturned; Application.ExitThread(); });
      ThreadWorker worker = CreateWorker("timer", client);
      WaitHandle[] waits = null;
      // The timer start is made on a thread that then runs a message loop, because the client is
      // expected to run later on that same thread once the loop dispatches it.
      Thread loop = new Thread(() =>
      {
        waits = worker.StartWindowsTimerThread();
        startReturned = true;
        Application.Run();
      });
      loop.IsBackground = true;
      loop.Start();

      Assert.True(loop.Join(Timeout));
      Assert.True(WaitHandle.WaitAll(waits, Timeout));
      Assert.True(ranAfterStartReturned);
      Assert.Same(loop, client.Thread);
      Assert.Equal("timer done", client.Result);
      Assert.Equal(1, _finished);
    }

    [Fact]
    public void AbortIsSeenByTheClientWhichThenAbortsExecution()
    {
      ManualResetEvent started = new ManualResetEvent(false);
      ManualResetEvent proceed = new ManualResetEvent(false);
      Boolean abortRequested = false;
      // The body signals that it is running, then blocks until the test has called Abort, so the
      // request is certain to be visible when IsAbortRequested is read.
      Client client = new Client(w =>
      {
        started.Set();
        proceed.WaitOne();
        abortRequested = w.IsAbortRequested;
        if (abortRequested)
        {
          w.AbortExecution();
        }
      });
      ThreadWorker worker = CreateWorker("abort", client);

      WaitHandle[] waits = worker.StartThread();
      Assert.True(started.WaitOne(Timeout));
      worker.Abort();
      proceed.Set();

      Assert.True(WaitHandle.WaitAll(waits, Timeout));
      Assert.True(abortRequested);
      Assert.True(worker.IsAborted);
      // Result staying null shows AbortExecution ended Run before its last line.
      Assert.Null(client.Result);
      Assert.Equal(1, _aborted);
      Assert.Equal(0, _finished);
    }

    [Fact]
    public void TerminateAbortsABlockedClient()
    {
      ManualResetEvent started = new ManualResetEvent(false);
      // The body blocks on an event nobody sets, so only Terminate can end it, and the background
      // thread cannot keep the process alive if the test fails.
      Client client = new Client(w => { started.Set(); new ManualResetEvent(false).WaitOne(); });
      ThreadWorker worker = CreateWorker("terminate", client);

      WaitHandle[] waits = worker.StartThread(true);
      Assert.True(started.WaitOne(Timeout));
      worker.Terminate();

      Assert.True(WaitHandle.WaitAll(waits, Timeout));
      Assert.True(worker.IsAborted);
      Assert.Null(client.Result);
      Assert.Equal(1, _aborted);
      Assert.Equal(0, _finished);
    }

    [Fact]
    public void StartupDelayHoldsTheClientBack()
    {
      Stopwatch watch = Stopwatch.StartNew();
      Int64 startedAt = 0;
      Client client = new Client(w => startedAt = watch.ElapsedMilliseconds);
      ThreadWorker worker = CreateWorker("delayed", client);
      worker.StartupDelay = 300;

      Assert.True(WaitHandle.WaitAll(worker.StartThread(), Timeout));
      // The 280 bound leaves 20 ms of slack against timer granularity when measuring the 300 ms
      // delay.
      Assert.True(startedAt >= 280, "client started after " + startedAt + " ms");
      Assert.Equal("delayed done", client.Result);
    }

    [Fact]
    public void ClientExceptionIsKeptInError()
    {
      InvalidOperationException thrown = new InvalidOperationException("client failed");
      Client client = new Client(w => { throw thrown; });
      ThreadWorker worker = CreateWorker("failing", client);

      Assert.True(WaitHandle.WaitAll(worker.StartThread(), Timeout));
      // The thrown exception is expected to be kept in Error rather than rethrown, and the run
      // still counts as finished, not aborted.
      Assert.Same(thrown, worker.Error);
      Assert.Equal(ThreadState.Stopped, worker.State);
      Assert.Equal(1, _finished);
      Assert.Equal(0, _aborted);
    }
  }
}
