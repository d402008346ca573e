using System;
using System.Threading.Tasks;

namespace NormeVex {
  /// <summary>
  /// Task thread allocator / dispatcher
  /// </summary>
  public interface ITaskThreadManager{

    /// <summary>
    /// Queues the action up to execute in order on the next available thread
    /// </summary>
    /// <param name="a">the action to execute</param>
    void QueueAction(Action a);

  }

}
