/*
 * Wraps System.Net.Http.HttpClient with a base URL, default headers, JSON request bodies and the
 * response cache inherited from Cache. Each request method turns a relative URL into an absolute
 * one with GetAbsURL and sends it. A successful response is then stored; when the request fails
 * and fallback is enabled, the stored response for the same key is returned instead. Query builds
 * escaped query strings, and Response<T> turns a raw response plus its body text into typed
 * results or an error message. Default headers go through the nested handler, which adds them only
 * to requests under the base URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.HTTP
{
    public class HttpClient : Cache
    {
        /// <summary>
        /// Message handler that adds its DefaultRequestHeaders to outgoing requests whose absolute
        /// URI starts with BaseURL; headers already present on the request are kept and not
        /// overwritten.
        /// </summary>
        public class HttpClientHandler : System.Net.Http.HttpClientHandler
        {
            public string BaseURL;

            /// <summary>
            /// HttpRequestHeaders has no public constructor, so the collection is taken from a
            /// throwaway request message.
            /// </summary>
            public HttpRequestHeaders DefaultRequestHeaders = new HttpRequestMessage().Headers;

            public HttpClientHandler()
            {
            }

            public HttpClientHandler(string baseURL)
            {
                BaseURL = baseURL;
            }

            protected override System.Threading.Tasks.Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                System.Threading.CancellationToken cancellationToken)
            {
                // The prefix test is a plain string comparison, so a request to another host never
                // receives these headers, while any URL beginning with the BaseURL text does.
                if (request.RequestUri.AbsoluteUri.StartsWith(BaseURL))
                    foreach (var header in DefaultRequestHeaders)
                        if (!request.Headers.Contains(header.Key))
                            request.Headers.Add(header.Key, header.Value);

                return base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>
        /// Collects query parameters as a key mapped to a list of distinct, non-empty values, and
        /// writes them out with ToQueryString.
        /// </summary>
        public class Query
        {
            private readonly Dictionary<string, List<string>> _params = new Dictionary<string, List<string>>();
            public List<string> Keys => _params.Keys.ToList();

            /// <summary>
            /// Reading a missing key throws KeyNotFoundException, unlike Get; setting replaces the
            /// list as given, without the empty or duplicate filtering that Add applies.
            /// </summary>
            public List<string> this[string key]
            {
                get => _params[key];
                set => _params[key] = value;
            }

            public bool Contains(string key)
            {
                return _params.ContainsKey(key);
            }

            /// <summary>
            /// Empty or null values are dropped, and a value already stored under the key is not
            /// added again.
            /// </summary>
            public void Add(string key, string value)
            {
                if (string.IsNullOrEmpty(value))
                    return;

                if (!_params.ContainsKey(key)) _params[key] = new List<string>();

                if (!_params[key].Contains(value)) _params[key].Add(value);
            }

            /// <summary>
            /// Removes empty entries from the caller's own list before merging, then keeps only
            /// distinct values; a list that ends up empty leaves the query unchanged and creates no
            /// key.
            /// </summary>
            public void Add(string key, List<string> value)
            {
                if (value == null)
                    return;

                value.RemoveAll(item => string.IsNullOrEmpty(item));

                if (value.Count == 0)
                    return;

                if (!_params.ContainsKey(key)) _params[key] = new List<string>();

                _params[key].AddRange(value);
                _params[key] = _params[key].Distinct().ToList();
            }

            public bool Remove(string key)
            {
                if (!_params.ContainsKey(key)) return false;

                return _params.Remove(key);
            }

            /// <summary>
            /// Returns a new empty list for a missing key; that list is not stored, so adding to it
            /// does not change the query.
            /// </summary>
            public List<string> Get(string key)
            {
                if (_params.ContainsKey(key)) return _params[key];

                return new List<string>();
            }

            /// <summary>
            /// Each value becomes its own escaped key=value pair, and pairs are joined with
            /// '&amp;'. After Add("a","1"), Add("a","2") and Add("b","x y"), the result holds a=1,
            /// a=2 and b=x%20y. No leading '?' is written.
            /// </summary>
            public string ToQueryString()
            {
                var array = _params.SelectMany(param => param.Value,
                    (param, arg) => Uri.EscapeDataString(param.Key) + "=" + Uri.EscapeDataString(string.IsNullOrEmpty(arg) ? "" : arg)).ToList();

                return string.Join("&", array);
            }
        }

        public class ErrorResponse
        {
            public string Error;
        }

        /// <summary>
        /// Holds the outcome of one call: status, raw message, typed results on success and an
        /// error message otherwise.
        /// </summary>
        public class Response<T>
        {
            public readonly string ErrorMessage;
            public readonly HttpResponseMessage RawResponse;
            public readonly T Results;
            public readonly HttpStatusCode StatusCode;

            /// <summary>
            /// A null raw response counts as 400 BadRequest. On success the body is deserialized as
            /// T with nulls ignored; a parse failure leaves Results at default and logs the message
            /// together with the body. On failure, ErrorMessage is the body's "Error" member when
            /// the body is a JSON object that has one, and otherwise the whole body text.
            /// </summary>
            public Response(HttpResponseMessage rawResponse, string content)
            {
                StatusCode = (HttpStatusCode)(rawResponse?.StatusCode ?? HttpStatusCode.BadRequest);
                RawResponse = rawResponse;

                if (rawResponse?.IsSuccessStatusCode == true)
                {
                    try
                    {
                        Results = JsonConvert.DeserializeObject<T>(content,
                            new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    }
                    catch (Exception exception)
                    {
                        Results = default;
                        ErrorMessage = exception.Message + " \n " + content;
                        Logger.LogError(ErrorMessage);
                    }
                }
                else
                {
                    Results = default;

                    try
                    {
                        var jObject = JsonConvert.DeserializeObject<JObject>(content);

                        if (jObject != null && jObject["Error"] != null)
                            ErrorMessage = jObject["Error"].ToString();
                        else
                            ErrorMessage = content;
                    }
                    catch (Exception e)
                    {
                        ErrorMessage = e.Message + " \n " + content;
                        Logger.LogError("[Response][Error] " + ErrorMessage);
                    }
                }
            }

            /// <summary>
            /// Takes an already typed value, kept only when the status is a success; otherwise
            /// Results is default and ErrorMessage stays null.
            /// </summary>
            public Response(HttpResponseMessage rawResponse, T content)
            {
                StatusCode = (HttpStatusCode)(rawResponse?.StatusCode ?? HttpStatusCode.BadRequest);
                RawResponse = rawResponse;

                if (rawResponse?.IsSuccessStatusCode == true)
                    try
                    {
                        Results = content;
                    }
                    catch (Exception exception)
                    {
                        Results = default;
                        ErrorMessage = $"{exception.Message} \n {content}";
                        Logger.LogError(ErrorMessage);
                    }
                else
                    Results = default;
            }

            /// <summary>
            /// Builds a failed response without a network call. The text is wrapped as {"Error":
            /// text} and parsed back by the string constructor, so ErrorMessage ends up equal to
            /// errorText and StatusCode is the given code, 400 by default.
            /// </summary>
            public static Response<T> NewErrorResponse(string errorText, HttpStatusCode statusCode = HttpStatusCode.BadRequest)
            {
                var response = new HttpResponseMessage
                {
                    StatusCode = statusCode
                };

                var errorResponse = new ErrorResponse { Error = errorText };
                return new Response<T>(response, JsonConvert.SerializeObject(errorResponse));
            }
        }

        private readonly System.Net.Http.HttpClient _httpClient;
        /// <summary>
        /// Set only by the base-URL constructor; it stays null when a custom handler is supplied,
        /// which changes where DefaultRequestHeaders points.
        /// </summary>
        private readonly HttpClientHandler _httpHandler;
        public readonly string BaseURL;

        public HttpClient(string baseURL, WebProxy proxy = null)
        {
            BaseURL = baseURL;

            _httpHandler = new HttpClientHandler(baseURL);

            if (proxy != null)
            {
                _httpHandler.Proxy = proxy;
                _httpHandler.UseProxy = true;
            }

            // A request may run for up to ten minutes before the client times out.
            _httpClient = new System.Net.Http.HttpClient(_httpHandler)
            {
                Timeout = TimeSpan.FromMinutes(10)
            };
        }

        /// <summary>
        /// Uses the given handler as is: no proxy setup, the library's default timeout and no
        /// base-URL header filtering.
        /// </summary>
        public HttpClient(string baseURL, HttpMessageHandler handler)
        {
            BaseURL = baseURL;
            _httpClient = new System.Net.Http.HttpClient(handler);
        }

        /// <summary>
        /// With the built-in handler, headers set here are attached only to requests under BaseURL;
        /// with a custom handler they go on the inner client and are sent with every request.
        /// </summary>
        public HttpRequestHeaders DefaultRequestHeaders
        {
            get
            {
                if (_httpHandler != null) return _httpHandler.DefaultRequestHeaders;

                return _httpClient.DefaultRequestHeaders;
            }
        }

        /// <summary>
        /// Caches a successful response under the URL as passed, relative or absolute; on failure
        /// with fallback enabled, a cached response for that same key replaces the failed one.
        /// </summary>
        public virtual async UniTask<HttpResponseMessage> Get(string url)
        {
            var response = await _httpClient.GetAsync(GetAbsURL(url));

            if (CacheResponses && response != null && response.IsSuccessStatusCode)
            {
                SetCachedResponse(url, response);
            }
            else if (ReturnCachedResponseIfAvailableAndRequestFails && IsKeyInCache(url))
            {
                return GetCachedResponse(url);
            }

            return response;
        }

        /// <summary>
        /// Serializes the body to JSON with null members omitted and posts it as UTF-8
        /// application/json. Caching and fallback follow Get and are keyed by URL only, so
        /// different bodies sent to one URL share a cache entry.
        /// </summary>
        public virtual async UniTask<HttpResponseMessage> Post(string url, object body)
        {
            var json = JsonConvert.SerializeObject(body,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            var response =
                await _httpClient.PostAsync(GetAbsURL(url), new StringContent(json, Encoding.UTF8, "application/json"));

            if (CacheResponses && response != null && response.IsSuccessStatusCode)
            {
                SetCachedResponse(url, response);
            }
            else if (ReturnCachedResponseIfAvailableAndRequestFails && IsKeyInCache(url))
            {
                return GetCachedResponse(url);
            }

            return response;
        }

        /// <summary>
        /// Builds the PATCH request by hand with the same JSON body rules as Post; caching and
        /// fallback are keyed by URL as in Get.
        /// </summary>
        public virtual async UniTask<HttpResponseMessage> Patch(string url, object body)
        {
            var json = JsonConvert.SerializeObject(body,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            var request = new HttpRequestMessage(new HttpMethod("PATCH"), GetAbsURL(url))
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };

            var response = await _httpClient.SendAsync(request);

            if (CacheResponses && response != null && response.IsSuccessStatusCode)
            {
                SetCachedResponse(url, response);
            }
            else if (ReturnCachedResponseIfAvailableAndRequestFails && IsKeyInCache(url))
            {
                return GetCachedResponse(url);
            }

            return response;
        }

        /// <summary>
        /// Deletes bypass the cache entirely, both for storing and for fallback.
        /// </summary>
        public virtual async UniTask<HttpResponseMessage> Delete(string url)
        {
            return await _httpClient.DeleteAsync(GetAbsURL(url));
        }

        /// <summary>
        /// Sends the request without passing it through GetAbsURL, so its URI must already be
        /// absolute. The cache key is that absolute URI, which differs from the relative key Get
        /// would use for the same resource.
        /// </summary>
        public virtual async UniTask<HttpResponseMessage> Send(HttpRequestMessage req)
        {
            var response = await _httpClient.SendAsync(req);

            if (CacheResponses && response != null && response.IsSuccessStatusCode)
            {
                SetCachedResponse(req.RequestUri.AbsoluteUri, response);
            }
            else if (ReturnCachedResponseIfAvailableAndRequestFails &&
                     IsKeyInCache(req.RequestUri.AbsoluteUri))
            {
                return GetCachedResponse(req.RequestUri.AbsoluteUri);
            }

            return response;
        }

        /// <summary>
        /// Sends raw bytes with any method. Request headers go on the message, and content headers
        /// such as a content type go on the body. The message is disposed when the call returns,
        /// and the cache is keyed by the URL as passed.
        /// </summary>
        public virtual async UniTask<HttpResponseMessage> Send(HttpMethod method, string url, byte[] rawData,
            Dictionary<string, string> requestHeaders = null, Dictionary<string, string> contentHeaders = null)
        {
            using (var requestMessage = new HttpRequestMessage(method, GetAbsURL(url)))
            {
                requestMessage.Content = new ByteArrayContent(rawData);

                if (requestHeaders != null)
                    foreach (var item in requestHeaders)
                        requestMessage.Headers.Add(item.Key, item.Value);


                if (contentHeaders != null)
                    foreach (var item in contentHeaders)
                        requestMessage.Content.Headers.Add(item.Key, item.Value);

                var response = await _httpClient.SendAsync(requestMessage);

                if (CacheResponses && response != null && response.IsSuccessStatusCode)
                {
                    SetCachedResponse(url, response);
                }
                else if (ReturnCachedResponseIfAvailableAndRequestFails && IsKeyInCache(url))
                {
                    return GetCachedResponse(url);
                }

                return response;
            }
        }

        /// <summary>
        /// Full http or https URLs pass through unchanged. Anything else is appended to BaseURL
        /// with no separator added, so "items/1" with a base ending in "/v1/" becomes the base
        /// followed directly by "items/1".
        /// </summary>
        protected virtual string GetAbsURL(string url)
        {
            if (url.StartsWith("http://") || url.StartsWith("https://")) return url;

            return BaseURL + url;
        }
    }
}
