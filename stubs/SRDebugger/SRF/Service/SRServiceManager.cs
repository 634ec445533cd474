// Stand-in for SRF's service manager: one service object per type, made on first use.
using System;
using System.Collections.Generic;

namespace SRF.Service
{
    public static class SRServiceManager
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static T GetService<T>() where T : class, new()
        {
            if (!services.TryGetValue(typeof(T), out object s)) services[typeof(T)] = s = new T();
            return (T)s;
        }
    }
}
