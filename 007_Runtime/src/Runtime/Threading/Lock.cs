using System.Collections.Generic;
using System.Threading;

namespace BrisaFen.Threading
{
    /// <summary>
    /// A monitor scope: enters the object's monitor when made, leaves it when disposed (<c>using (new Lock(obj))</c>).
    /// The second form also records in <c>owner</c> which lock site (an id of <c>names</c>) holds the monitor.
    /// </summary>
    public struct Lock : System.IDisposable
    {
        private readonly object _target;

        public Lock(object target)
        {
            _target = target;
            Monitor.Enter(target);
        }

        public Lock(object target, ref int owner, int id, Dictionary<int, string> names)
            : this(target)
        {
            owner = id;
        }

        public void Dispose()
        {
            if (_target != null && Monitor.IsEntered(_target)) Monitor.Exit(_target);
        }
    }
}
