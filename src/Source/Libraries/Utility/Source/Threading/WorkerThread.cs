/*
 * Runs one ThreadWorker: it resets the worker, records the current thread, calls Run, and maps the
 * outcome to State and to the aborted or finished event. The awake handle is set last, after the
 * handlers return, so a caller waiting on it sees the final State.
 */
using System;
using System.Threading;

namespace TrackIt.Utility.Threading
{
  internal sealed class WorkerThread
  {
    #region Fields
    /// <summary>
    /// As an AutoResetEvent, one successful wait consumes the signal, and a second wait on the same
    /// handle blocks.
    /// </summary>
    private AutoResetEvent _awake = new AutoResetEvent(false);
    private ThreadWorker   _worker;

    #endregion
    #region Properties
    public AutoResetEvent AwakeHandle
    {
      get { return _awake; }
    }
    public ThreadWorker Worker
    {
      get { return _worker; }
      set { _worker = value; }
    }
    #endregion
    #region ctor
    public WorkerThread(ThreadWorker worker)
    {
      Worker = worker;
    }
    #endregion

    #region Runner
    public void Start()
    {
      Start(null);
    }

    public void Start(Object callArg)
    {
      ThreadFinishedEventArgs eventArgs = new ThreadFinishedEventArgs(Worker);
      try
      {
        Worker.Reset();
        Worker.ExecutingThread = Thread.CurrentThread;
        Worker.Run();
      }
      catch (ThreadWorkerAbortedException)
      {
        // Both abort paths mark the worker Aborted so that the finally block raises the aborted
        // event.
        Worker.State = ThreadState.Aborted;
      }
      catch (ThreadAbortException)
      {
        Worker.State = ThreadState.Aborted;
      }
      catch (Exception error)
      {
        // Any other failure is stored, and the run still ends as Stopped with the finished event.
        Worker.Error = error;
      }
      finally
      {
        if (Worker.State == ThreadState.Aborted)
        {
          Worker.NotifyWorkerThreadAborted(eventArgs);
        }
        else
        {
          Worker.State = ThreadState.Stopped;
          Worker.NotifyWorkerThreadFinished(eventArgs);
        }
        AwakeHandle.Set();
      }

    } // void Start(...)
    #endregion
  }
}
