/*
 * Runs three workers that each add up 1 to N on their own thread, with N being 1000, 2000 and
 * 3000. It blocks on the wait handles returned by StartThreads, then prints each sum and worker
 * state. A handler on the collection's all-finished event prints the worker count it is given.
 */
using System;
using System.Threading;
using TrackIt.Utility.Threading;

namespace ThreadingExample
{
  /// <summary>
  /// Sums the numbers from 1 to Count on its worker's thread.
  /// </summary>
  internal sealed class Summer : IThreadable
  {
    public Int32 Count;
    public Int64 Sum;

    public void Run(ThreadWorker threadWorker)
    {
      for (Int32 i = 1; i <= Count; i++)
      {
        Sum += i;
      }
    }
  }

  internal static class Program
  {
    private static void Main()
    {
      ThreadWorkerCollection workers = new ThreadWorkerCollection();
      for (Int32 i = 1; i <= 3; i++)
      {
        workers.Add(new ThreadWorker("summer " + i, new Summer { Count = i * 1000 }));
      }
      workers.AllWorkerThreadsFinishedEvent += (sender, args) =>
        Console.WriteLine("All " + args.WorkersEventArgs.Count + " workers finished.");

      WaitHandle.WaitAll(workers.StartThreads());

      foreach (ThreadWorker worker in workers)
      {
        // ClientWorker returns the Summer passed to the constructor above, so the cast holds, and
        // Sum is read only after WaitAll has returned.
        Summer summer = (Summer)worker.ClientWorker;
        Console.WriteLine(worker.Name + ": sum 1.." + summer.Count + " = " + summer.Sum + ", state " + worker.State);
      }
    }
  }
}
