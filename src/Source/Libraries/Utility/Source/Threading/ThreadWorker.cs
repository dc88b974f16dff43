/*
 * Describes one unit of client work and its run settings, and offers start methods that hand it to
 * ThreadingHelper for a dedicated thread, a pool thread, a Windows Forms timer tick or a
 * BackgroundWorker. Whichever launcher is used, WorkerThread calls Reset, records the executing
 * thread and calls Run, which waits out StartupDelay and then invokes the client's IThreadable.Run
 * with this worker. Stopping is cooperative through IsAbortRequested, forced through Terminate, or
 * done by the client calling AbortExecution. Afterwards WorkerThread sets State, raises either the
 * finished or the aborted event, and then signals the wait handle returned by the start method.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TrackIt.Utility.Threading
{
  public sealed class ThreadWorker
  {
    #region Fields
    /// <summary>
    /// Starts as Unstarted; Reset sets Running, and WorkerThread later sets Aborted or Stopped,
    /// which IsRunning and IsAborted read.
    /// </summary>
    private ThreadState            _state        = ThreadState.Unstarted;
    private String                 _name;
    private Int32                  _id;
    private IThreadable            _clientWorker;
    /// <summary>
    /// Cooperative stop flag: set by Abort and Terminate, and cleared by CancelAbort and by Reset
    /// at the start of every run, so a request made before the run starts is discarded.
    /// </summary>
    private Boolean                _abortRequested;
    /// <summary>
    /// Like AppartmentState and IsBackgroundThread, this is applied only when StartThread creates a
    /// dedicated Thread; the pooled, timer and background launches ignore it.
    /// </summary>
    private ThreadPriority         _priority     = ThreadPriority.Normal;
    private ApartmentState         _appartmentState;
    /// <summary>
    /// Set by WorkerThread when the client's Run throws anything other than the two abort
    /// exceptions; Reset does not clear it, so it carries over into later runs.
    /// </summary>
    private Exception              _error;
    /// <summary>
    /// Milliseconds to block the running thread before the client starts; zero or a negative value
    /// means no delay.
    /// </summary>
    private Int32                  _startupDelay;
    /// <summary>
    /// Set by WorkerThread to the thread doing the work; Terminate aborts it.
    /// </summary>
    private Thread                 _executingThread;
    private Boolean                _isBackgroundThread;
    #endregion

    /// <summary>
    /// Both setters validate, so a blank name or a null client throws here.
    /// </summary>
    public ThreadWorker(String name, IThreadable clientWorker)
    {
      Name = name;
      ClientWorker = clientWorker;
    }

    #region Properties
    public String Name
    {
      get { return _name; }
      set
      {
        // Whitespace-only names are rejected too: "  " trims to length 0.
        if (value == null || value.Trim().Length == 0)
        {
          throw new ArgumentNullException("ThreadWorker name null or empty.");
        }
        _name = value;
      }
    }

    public Int32 Id
    {
      get { return _id; }
      // Reset sets this to the managed id of the thread running the work, so it can change with
      // each run.
      internal set { _id = value; }
    }
    public IThreadable ClientWorker
    {
      get { return _clientWorker; }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException("Attempting to set a null IThreadable instance.");
        }
        _clientWorker = value;
      }
    }

    public ThreadState State
    {
      get { return _state; }
      internal set { _state = value; }
    }
    public Boolean IsAbortRequested
    {
      get { return _abortRequested; }
      set { _abortRequested = value; }
    }
    public Boolean IsRunning
    {
      get { return State == ThreadState.Running; }
    }
    public Boolean IsAborted
    {
      get { return State == ThreadState.Aborted; }
    }
    public ThreadPriority Priority
    {
      get { return _priority; }
      set { _priority = value; }
    }
    public ApartmentState AppartmentState
    {
      get { return _appartmentState; }
      set { _appartmentState = value; }
    }
    
    public Exception Error
    { 
      get { return _error; }
      set { _error = value; }
    }
    public Int32 StartupDelay
    {
      get { return _startupDelay; }
      set { _startupDelay = value; }
    }
    public Thread ExecutingThread
    {
      get { return _executingThread; }
      set { _executingThread = value; }
    }
    public Boolean IsBackgroundThread
    {
      get { return _isBackgroundThread; }
      set { _isBackgroundThread = value; }
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Abort gracefully as the client progresses through his IThreadable.Run(). Method.
    /// </summary>
    public void Abort()
    {
      // Only a flag; nothing stops until the client's Run reads IsAbortRequested.
      IsAbortRequested = true;
    }
    public void CancelAbort()
    {
      IsAbortRequested = false;
    }

    /// <summary>
    /// Abort immediately, calls Thread.Abort methods that will in turn throw a ThreadAbortException.
    /// </summary>
    public void Terminate()
    {
      // If no thread has been recorded yet, only the flag changes, and the next run's Reset clears
      // it.
      IsAbortRequested = true;
      if (ExecutingThread != null)
      {
        // Thread.Abort raises ThreadAbortException in the target thread, and WorkerThread records
        // it as Aborted.
        ExecutingThread.Abort();
      }
    }

    public void AbortExecution()
    {
      // When this is thrown from inside the client's Run, WorkerThread catches it, marks the
      // worker Aborted and raises the aborted event instead of the finished one.
      throw new ThreadWorkerAbortedException(Name);
    }

    public WaitHandle[] StartThread()
    {
      return ThreadingHelper.StartThread(this);
    }
    public WaitHandle[] StartThread(Boolean isBackgroundThread)
    {
      // The flag is stored on the worker, so later StartThread() calls without the argument keep
      // it.
      IsBackgroundThread = isBackgroundThread;
      return ThreadingHelper.StartThread(this);
    }
    /// <summary>
    /// Queues the work on the ThreadPool; the name, priority, apartment and background settings are
    /// not applied.
    /// </summary>
    public WaitHandle[] StartPooledThread()
    {
      return ThreadingHelper.StartPooledThread(this);
    }

    /// <summary>
    /// The Windows Forms timer ticks after 50 ms on the thread that started it, so that thread must
    /// pump messages for the work to begin.
    /// </summary>
    public WaitHandle[] StartWindowsTimerThread()
    {
      return ThreadingHelper.StartWindowsTimerThread(this);
    }
    /// <summary>
    /// BackgroundWorker runs DoWork on a pool thread.
    /// </summary>
    public WaitHandle[] StartWindowsBackgroundThread()
    {
      return ThreadingHelper.StartWindowsBackgroundThread(this);
    }
    #endregion
    #region Internal methods

    /// <summary>
    /// Delegates to client run method.
    /// </summary>
    internal void Run()
    {
      // Check if we need to delay the talk a while.
      CheckDelayStart();

      // Jump to client's run method.
      ClientWorker.Run(this);
    }

    /// <summary>
    /// Checks if we need to initially delay the work. Some apps cannot handle the run of the worker
    /// when requested by the host.
    /// </summary>
    private void CheckDelayStart()
    {
      if(StartupDelay > 0)
      {
        // Nothing signals this event, so WaitAll just times out; for example, a StartupDelay of
        // 2000 blocks about two seconds.
        AutoResetEvent awake = new AutoResetEvent(false);
        WaitHandle[] waitHandle = new WaitHandle[]{awake};
        WaitHandle.WaitAll(waitHandle, StartupDelay,false);
      }
    }

    /// <summary>
    /// Resets internals to allow variables to run the task again.
    /// </summary>
    internal void Reset()
    {
      // Runs on the executing thread, which is why Id captures that thread; State becomes Running
      // before the client is called.
      State = ThreadState.Running;
      Id    = Thread.CurrentThread.ManagedThreadId;
      CancelAbort();
    }
    #endregion

    #region Events
    private EventHandler<ThreadFinishedEventArgs> _threadFinishedEvent;
    public event EventHandler<ThreadFinishedEventArgs> WorkerThreadFinishedEvent
    {
      add
      {
        // Lock-free subscribe: the delegate is rebuilt from the observed value and the loop
        // retries if another thread replaced the field meanwhile, so concurrent adds never lose a
        // handler.
        EventHandler<ThreadFinishedEventArgs> current = _threadFinishedEvent;
        EventHandler<ThreadFinishedEventArgs> assumed;
        do
        {
          assumed = current;
          EventHandler<ThreadFinishedEventArgs> combined = (EventHandler<ThreadFinishedEventArgs>)Delegate.Combine(assumed, value);
          current = Interlocked.CompareExchange(ref _threadFinishedEvent, combined, assumed);
        }
        while (current != assumed);
      }
      remove
      {
        // Same compare-and-swap retry as add; removing a handler that is not present leaves the
        // list unchanged.
        EventHandler<ThreadFinishedEventArgs> current = _threadFinishedEvent;
        EventHandler<ThreadFinishedEventArgs> assumed;
        do
        {
          assumed = current;
          EventHandler<ThreadFinishedEventArgs> remaining = (EventHandler<ThreadFinishedEventArgs>)Delegate.Remove(assumed, value);
          current = Interlocked.CompareExchange(ref _threadFinishedEvent, remaining, assumed);
        }
        while (current != assumed);
      }
    }
    /// <summary>
    /// Handlers run synchronously on the worker's thread, inside WorkerThread's finally block,
    /// before its awake handle is set.
    /// </summary>
    public void NotifyWorkerThreadFinished(ThreadFinishedEventArgs args)
    {
      if (_threadFinishedEvent != null)
      {
        _threadFinishedEvent(this, args);
      }
    }

    /// <summary>
    /// Raised instead of the finished event when a run ends as Aborted; ThreadingHelper's
    /// collection waiters subscribe only to the finished event.
    /// </summary>
    private EventHandler<ThreadFinishedEventArgs> _threadAbortedEvent;
    public event EventHandler<ThreadFinishedEventArgs> WorkerThreadAbortedEvent
    {
      add
      {
        // Same lock-free retry loop as WorkerThreadFinishedEvent.
        EventHandler<ThreadFinishedEventArgs> current = _threadAbortedEvent;
        EventHandler<ThreadFinishedEventArgs> assumed;
        do
        {
          assumed = current;
          EventHandler<ThreadFinishedEventArgs> combined = (EventHandler<ThreadFinishedEventArgs>)Delegate.Combine(assumed, value);
          current = Interlocked.CompareExchange(ref _threadAbortedEvent, combined, assumed);
        }
        while (current != assumed);
      }
      remove
      {
        EventHandler<ThreadFinishedEventArgs> current = _threadAbortedEvent;
        EventHandler<ThreadFinishedEventArgs> assumed;
        do
        {
          assumed = current;
          EventHandler<ThreadFinishedEventArgs> remaining = (EventHandler<ThreadFinishedEventArgs>)Delegate.Remove(assumed, value);
          current = Interlocked.CompareExchange(ref _threadAbortedEvent, remaining, assumed);
        }
        while (current != assumed);
      }
    }
    /// <summary>
    /// Handlers run on the worker's thread before its wait handle is signaled.
    /// </summary>
    public void NotifyWorkerThreadAborted(ThreadFinishedEventArgs args)
    {
      if (_threadAbortedEvent != null)
      {
        _threadAbortedEvent(this, args);
      }
    }
    #endregion
  }
}
