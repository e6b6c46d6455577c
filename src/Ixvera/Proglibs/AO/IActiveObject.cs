using System;

namespace Ixvera.Proglibs.AO {
  /// <summary>
  /// Runs scheduled actions one at a time, in the order they were scheduled, on its own worker.
  /// </summary>
  public interface IActiveObject {
    ScheduledAction Schedule(Action action);

    /// <summary>
    /// Wraps an object that only this active object's actions touch.
    /// </summary>
    IInner<T> CreateInner<T>(T value);
  }
}
