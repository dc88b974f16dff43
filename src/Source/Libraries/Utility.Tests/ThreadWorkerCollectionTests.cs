/*
 * Checks that a worker collection raises its all-finished report exactly once, listing every
 * worker, when three quick workers start on dedicated threads or on the pool. Each case repeats
 * 200 rounds so that workers finishing almost together get many chances to cause a duplicate or
 * missed report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TrackIt.Utility.Threading;
using Xunit;

namespace TrackIt.Utility.Tests
{
  public class ThreadWorkerCollectionTests
  {
    private const Int32 Timeout = 10000;

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void QuickWorkersAreAllReportedOnce(Boolean pooled)
    {
      for (Int32 round = 0; round < 200; round++)
      {
        ThreadWorkerCollection workers = new ThreadWorkerCollection();
        for (Int32 i = 0; i < 3; i++)
        {
          workers.Add(new ThreadWorker("worker " + i, new Client()));
        }
        List<AllThreadsFinishedEventArgs> reports = new List<AllThreadsFinishedEventArgs>();
        workers.AllWorkerThreadsFinishedEvent += (sender, args) => { lock (reports) { reports.Add(args); } };

        WaitHandle[] waits = pooled ? workers.StartPooledThreads() : workers.StartThreads();

        Assert.Equal(workers.Count, waits.Length);
        Assert.True(WaitHandle.WaitAll(waits, Timeout));
        // Single is asserted right after WaitAll, so the test expects the report to be raised
        // before the last wait handle is signalled.
        Assert.Single(reports);
        Assert.Equal(workers.OrderBy(w => w.Name), reports[0].WorkersEventArgs.Select(a => a.Worker).OrderBy(w => w.Name));
        foreach (ThreadWorker worker in workers)
        {
          Assert.Equal(worker.Name + " done", ((Client)worker.ClientWorker).Result);
        }
      }
    }
  }
}
