using System.Threading.Tasks;

namespace Ixvera.Proglibs.AO {
  /// <summary>
  /// An action handed to an active object.
  /// </summary>
  public sealed class ScheduledAction {
    private readonly Task mTask;

    internal ScheduledAction(Task task) {
      mTask = task;
    }

    /// <summary>
    /// Blocks until the action ran, and rethrows what it threw.
    /// </summary>
    public void Wait() {
      mTask.GetAwaiter().GetResult();
    }
  }
}
