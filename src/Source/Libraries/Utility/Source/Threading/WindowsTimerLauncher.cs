/*
 * Defers a WorkerThread's run to the first tick of a Windows Forms timer, so the work runs on the
 * message-pumping thread that called Start.
 */
using System;
using System.Windows.Forms;

namespace TrackIt.Utility.Threading
{
  internal sealed class WindowsTimerLauncher
  {
    private Timer _startUpTimer;
    private WorkerThread _workerThread;
    
    public WindowsTimerLauncher(WorkerThread workerThread)
    {
      _workerThread = workerThread;
    }

    public void Start()
    {
      _startUpTimer = new Timer();
      _startUpTimer.Interval = 50;
      _startUpTimer.Tick += new EventHandler(TimerEventProcessor);
      _startUpTimer.Start();
    }

    private void TimerEventProcessor(Object sender, EventArgs args)
    {
      // Stopping the timer before running gives exactly one delayed run.
      _startUpTimer.Stop();
      _startUpTimer.Dispose();
      _workerThread.Start();
    }



  }
}
