/*
 * Client work, invoked on the worker's thread with its owning ThreadWorker.
 */
namespace TrackIt.Utility.Threading
{
  public interface IThreadable
  {
    void Run(ThreadWorker threadWorker);
  }
}
