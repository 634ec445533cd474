// Stand-in for Battlehub's IOCContainer: a local registry of one object per type.
using System;
using System.Collections.Generic;

namespace Battlehub.RTCommon
{
    public class IOCContainer
    {
        private readonly Dictionary<Type, object> registered = new Dictionary<Type, object>();

        public void Register<T>(T instance) { registered[typeof(T)] = instance; }

        public T Resolve<T>() => registered.TryGetValue(typeof(T), out object o) ? (T)o : default(T);
    }
}
