using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvera.Proglibs.AO {
  /// <summary>
  /// One background worker thread takes the actions from a queue and runs them in order.
  /// </summary>
  internal sealed class ActiveObject : IActiveObject {
    private readonly BlockingCollection<Task> mQueue = new BlockingCollection<Task>();

    public ActiveObject() {
      var worker = new Thread(() => {
        foreach (Task task in mQueue.GetConsumingEnumerable()) {
          // Runs on this thread; what the action throws is kept in the task for Wait.
          task.RunSynchronously();
        }
      });
      worker.IsBackground = true;
      worker.Start();
    }

    public ScheduledAction Schedule(Action action) {
      var task = new Task(action);
      mQueue.Add(task);
      return new ScheduledAction(task);
    }

    public IInner<T> CreateInner<T>(T value) {
      return new Inner<T>(value);
    }

    private sealed class Inner<T> : IInner<T> {
      public Inner(T value) {
        Value = value;
      }

      public T Value { get; }
    }
  }
}
