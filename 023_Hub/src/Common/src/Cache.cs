/*
 * In-memory key/value cache that can also store HTTP responses, flattening each to its body string
 * plus status code and building a new HttpResponseMessage on read. Plain values and response
 * bodies share one dictionary, while status codes sit in a separate one, so a response comes back
 * only when both maps hold the key. The two public flags are not read by this class.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace WelmeTor.Common
{
    public class Cache
    {
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();
        private readonly Dictionary<string, HttpStatusCode> _statusCache = new Dictionary<string, HttpStatusCode>();

        public bool ReturnCachedResponseIfAvailableAndRequestFails;
        public bool CacheResponses;

        public virtual void ClearCache()
        {
            // Only the value map is cleared. Status entries stay, but GetCachedResponse still
            // returns null afterwards because it also needs the key in the value map.
            _cache.Clear();
        }

        public virtual bool IsKeyInCache(string key)
        {
            return _cache.ContainsKey(key);
        }

        public virtual void SetCache(string key, object value)
        {
            _cache[key] = value;
        }

        public virtual object GetCache(string key)
        {
            if (!_cache.ContainsKey(key))
            {
                return null;
            }

            return _cache[key];
        }

        public virtual T GetCacheAsType<T>(string key)
        {
            // A stored value that is not a T throws on the cast. A missing key yields null, which
            // casts for reference types but throws for value types.
            return (T) GetCache(key);
        }

        public virtual void SetCachedResponse(string key, HttpResponseMessage resp)
        {
            try
            {
                // Blocks synchronously on the body read. If the read fails, the error is logged
                // and neither map is updated.
                string content = resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                _cache[key] = content;
                _statusCache[key] = resp.StatusCode;
            }
            catch (System.Exception e)
            {
                Logger.LogError($"[SetCachedResponse] Error: {e}");
            }
        }

        public virtual HttpResponseMessage GetCachedResponse(string key)
        {
            if (!IsKeyInCache(key) || !_statusCache.ContainsKey(key))
            {
                return null;
            }

            try
            {
                // A non-string value stored under this key through SetCache makes the cast throw,
                // which is logged, and null is returned.
                string result = GetCacheAsType<string>(key);
                HttpStatusCode statusCode = _statusCache[key];
                return new HttpResponseMessage(statusCode) {Content = new StringContent(result)};
            }
            catch (System.Exception e)
            {
                Logger.LogError($"[GetCachedResponse] Error: {e}");
            }

            return null;
        }
    }
}
