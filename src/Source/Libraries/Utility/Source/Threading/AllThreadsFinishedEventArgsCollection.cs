/*
 * Per-worker finish arguments, appended in the order the workers report finishing.
 */
using System.Collections.Generic;

namespace TrackIt.Utility.Threading
{
  public sealed class AllThreadsFinishedEventArgsCollection : List<ThreadFinishedEventArgs>
  {
  }
}
