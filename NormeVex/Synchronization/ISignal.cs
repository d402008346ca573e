using System;

namespace NormeVex.Synchronization {
  /// <summary>
  /// Interface for any synchronization signalling classes i.e. MultiEventSignal
  /// </summary>
  public interface ISignal {

    /// <summary>
    /// uniqie id of signal
    /// </summary>
    uint Id { get; }

    /// <summary>
    /// Signals that the task is finished
    /// </summary>
    void WorkComplete();

    /// <summary>
    /// Waits for the signal to be completed...if the timeout specified, then will timeout
    /// </summary>
    /// <param name="timeout">maximum to wait before time'ing out</param>
    /// <returns>true if signal was set, false if timedout</returns>
    bool WaitForSignal(TimeSpan? timeout = null);

  }

}
