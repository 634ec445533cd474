using System.Collections.Generic;

namespace BrisaFen.Threading
{
    /// <summary>
    /// Holds the task schedulers of one scope by their name hash, so that all owners in the scope share them.
    /// </summary>
    public class ScopedRegistry
    {
        private readonly Dictionary<int, TaskScheduler> _schedulers = new Dictionary<int, TaskScheduler>();

        public TaskScheduler GetOrAdd(int nameHash, System.Func<TaskScheduler> create)
        {
            lock (_schedulers)
            {
                if (!_schedulers.TryGetValue(nameHash, out var scheduler))
                    _schedulers[nameHash] = scheduler = create();
                return scheduler;
            }
        }
    }
}
