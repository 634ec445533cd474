using System;
using System.Threading;

namespace BrisaFen.Threading
{
    /// <summary>
    /// A unit of work that carries its Data; started on a TaskScheduler, it runs as a System.Threading.Tasks.Task
    /// whose AsyncState is this task, and it can be cancelled through its CancellationToken.
    /// </summary>
    public class Task
    {
        private readonly Action<object> _action;
        private readonly TaskLogger _logger;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public object Data { get; set; }

        public CancellationToken CancellationToken => _cancellation.Token;

        public Task(Action<object> action, TaskLogger logger)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
            _logger = logger;
        }

        public void Start(TaskScheduler scheduler)
        {
            new System.Threading.Tasks.Task(_action, this, CancellationToken).Start(scheduler);
        }

        public void Cancel()
        {
            _cancellation.Cancel();
        }
    }
}
