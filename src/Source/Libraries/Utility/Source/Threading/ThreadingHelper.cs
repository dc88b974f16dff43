using System;
using System.Collections.Generic;
using System.Threading;

namespace TrackIt.Utility.Threading
{
  /// <summary>
  /// Every start method returns handles that become signalled only after the worker's finish or
  /// abort notification has run.
  /// </summary>
  static class ThreadingHelper
  {
    #region Fields
    private static WaitHandle[] EmptyWaits = new WaitHandle[1];
    private static AutoResetEvent  SignaledAwait      = new AutoResetEvent(false);
    private static WaitHandle[] SignaledWaits = new WaitHandle[1] { SignaledAwait };
    #endregion

    static ThreadingHelper()
    {
      SignaledAwait.Set();
    }


    #region Methods
    public static WaitHandle[] StartPooledThread(ThreadWorker worker)
    {
      WaitHandle[] waits = new WaitHandle[1];

      WorkerThread workerThread = CreatePooledWorkerThread(worker);

      waits[0] = workerThread.AwakeHandle;

      return waits;
    } // WaitHandle[] StartPooledThread(...)

    /// <summary>
    /// Each worker is queued on the thread pool, plus one more pool item for the waiter.
    /// </summary>
    public static WaitHandle[] StartPooledThreads(ThreadWorkerCollection workers)
    {
      WorkerThreadsWaiter workersWaiter = new WorkerThreadsWaiter();
      WaitHandle[] waits = new WaitHandle[workers.Count];

      // Save a reference to all of the clients that we are handling here.
      workersWaiter.Workers = workers;

      Int32 i = 0;
      foreach (ThreadWorker worker in workers)
      {
        // Null entries are skipped, so with nulls the trailing slots of waits stay null. The
        // handler is attached before the thread is created, so a worker that ends at once is still
        // counted.
        if (worker != null)
        {
          // Add us to receive the method callback notification when the threa has been completed.
          worker.WorkerThreadFinishedEvent += new EventHandler<ThreadFinishedEventArgs>(workersWaiter.OnSingleWorkerThreadFinished);
          // Create a thread instance for the client.
          WorkerThread workerThread = CreatePooledWorkerThread(worker);
          // Add thread's awake handle to array so the caller can wait until each and everyone of them have been probed.
          waits[i] = workerThread.AwakeHandle;
          // Maintain array index.
          i++;
        }
      }

      // Queued last so all handlers are attached before the waiter starts blocking.
      ThreadPool.QueueUserWorkItem(new WaitCallback(workersWaiter.Start));

      return waits;
    } // WaitHandle[] StartPooledThreads(...)

    public static WaitHandle[] StartThread(ThreadWorker worker)
    {
      WaitHandle[] waits = new WaitHandle[1];

      waits[0] = CreateWorkerThread(worker).AwakeHandle;

      return waits;
    } // WaitHandle[] StartThread(...)

    public static WaitHandle[] StartThreads(ThreadWorkerCollection workers)
    {
      WorkerThreadsWaiter  workersWaiter = new WorkerThreadsWaiter();
      WaitHandle[] waits = new WaitHandle[workers.Count];

      // Save a reference to all of the clients that we are handling here.
      workersWaiter.Workers = workers;

      Int32 i = 0;
      foreach (ThreadWorker worker in workers)
      {
        if (worker != null)
        {
          // Add us to receive the method callback notification when the threa has been completed.
          worker.WorkerThreadFinishedEvent += new EventHandler<ThreadFinishedEventArgs>(workersWaiter.OnSingleWorkerThreadFinished);
          // Create a thread instance for the client.
          WorkerThread  workerThread = CreateWorkerThread(worker);
          // Add thread's awake handle to array so the caller can wait until each and everyone of them have been probed.
          waits[i] = workerThread.AwakeHandle;
          // Maintain array index.
          i++;
        }
      }

      // Finally start
      ThreadPool.QueueUserWorkItem(new WaitCallback(workersWaiter.Start));

      return waits;
    } // WaitHandle[] StartThreads(...)

    public static WaitHandle[] StartWindowsTimerThread(ThreadWorker threadWorker)
    {
      WaitHandle[] waits = new WaitHandle[1];

      // Create thread instance
      waits[0] = CreateWindowsTimer(threadWorker).AwakeHandle;

      return waits;
    }
    public static WaitHandle[] StartWindowsBackgroundThread(ThreadWorker threadWorker)
    {
      WaitHandle[] waits = new WaitHandle[1];

      // Create thread instance
      waits[0] = CreateWindowsBackgroundWorker(threadWorker).AwakeHandle;

      return waits;
    }
    #endregion
    #region Helpers
    private static WorkerThread CreateWorkerThread(ThreadWorker worker)
    {
      // Create a thread worker
      WorkerThread workerThread = new WorkerThread(worker);

      Thread managed = new Thread(new ThreadStart(workerThread.Start));
      // Assign the name of the thread for debugging purposes.
      managed.Name = worker.Name;
      managed.Priority = worker.Priority;
      // Apartment state must be set before Start; the runtime rejects it afterwards.
      managed.SetApartmentState(worker.AppartmentState);
      managed.IsBackground  = worker.IsBackgroundThread;
      managed.Start();

      return workerThread;
    }

    /// <summary>
    /// Pool threads keep their own priority, apartment and background settings; the worker's
    /// options are not applied.
    /// </summary>
    private static WorkerThread CreatePooledWorkerThread(ThreadWorker worker)
    {
      // Create a thread worker
      WorkerThread workerThread = new WorkerThread(worker);
      
      // Queue it to be handled whenever is it convenient for the OS.
      ThreadPool.QueueUserWorkItem(new WaitCallback(workerThread.Start));

      return workerThread;
    }

    /// <summary>
    /// The worker later runs on the thread that pumps messages for this timer. If that thread has
    /// no message loop, it never starts.
    /// </summary>
    private static WorkerThread CreateWindowsTimer(ThreadWorker worker)
    {
      WorkerThread workerThread   = new WorkerThread(worker);
      WindowsTimerLauncher launcher  = new WindowsTimerLauncher(workerThread);
      launcher.Start();
      return workerThread;
    }
    private static WorkerThread CreateWindowsBackgroundWorker(ThreadWorker worker)
    {
      WorkerThread workerThread = new WorkerThread(worker);
      WindowsBackgroundWorker launcher = new WindowsBackgroundWorker(workerThread);
      launcher.Start();
      return workerThread;
    }

    #endregion
  }
}
