/*
 * Runs a WorkerThread inside a BackgroundWorker's DoWork, so the work executes on a pool thread,
 * and disposes the BackgroundWorker when it completes.
 */
using System.ComponentModel;

namespace TrackIt.Utility.Threading
{
  internal sealed class WindowsBackgroundWorker
  {
    private BackgroundWorker _backgroundWorker;
    private WorkerThread _workerThread;

    public WindowsBackgroundWorker(WorkerThread workerThread)
    {
      _workerThread = workerThread;
      InitializeBackgroundWorker();
    }

    private void InitializeBackgroundWorker()
    {
      _backgroundWorker = new BackgroundWorker();
      _backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
      _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
    }

    public void Start()
    {
      _backgroundWorker.RunWorkerAsync();
    }

    void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      _workerThread.Start();
    }
    
    void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // BackgroundWorker raises completion through the captured synchronization context, or on a
      // pool thread if there is none.
      _backgroundWorker.Dispose();
    }



  }
}
