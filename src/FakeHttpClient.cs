/*
 * Records outgoing HTTP calls instead of sending them. Each FakeHttpClient method builds a
 * FakeHttpResponseMessage that holds the verb, the URL and whatever payload form that call shape
 * uses, and returns it straight away. Despite the Async names, no Task is involved and nothing
 * goes over the network.
 */
using System;

namespace ObbeNia
{
    using System.Net.Http;
    using System.Net.Http.Headers;

    using ObbeNia.Contract;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    internal class BoxStateAlarmDtoV2
    {
        /// <summary>
        /// Gets or sets Box's NickName.
        /// </summary>
        public string BoxNo { get; set; }

        /// <summary>
        /// Gets or sets Box's Id.
        /// </summary>
        public long BoxId { get; set; }

        /// <summary>
        /// Gets or sets Box's Connection State.
        /// </summary>
        public BoxConnectionState State { get; set; }

        /// <summary>
        /// Gets or sets Box's Alarm Count
        /// </summary>
        public int AlarmCount { get; set; }
    }

    /// <summary>
    /// This is a record of a request rather than a response. Each constructor fills only the
    /// properties its call shape has and leaves the rest null.
    /// </summary>
    internal class FakeHttpResponseMessage
    {
        public FakeHttpResponseMessage(HttpMethod method, string url)
        {
            this.Method = method;
            this.Url = url;
        }

        /// <summary>
        /// ArgsType keeps the generic T from the JSON helpers. It can differ from Args.GetType()
        /// when T is a base type, and it stays informative when Args is null.
        /// </summary>
        public FakeHttpResponseMessage(HttpMethod method, string url, object args, Type argsType)
        {
            this.Method = method;
            this.Url = url;
            this.Args = args;
            this.ArgsType = argsType;
        }

        public FakeHttpResponseMessage(HttpMethod method, string url, HttpContent httpContent)
        {
            this.Method = method;
            this.Url = url;
            this.HttpContent = httpContent;
        }

        /// <summary>
        /// Takes a request, not a response; the request itself is kept in Request and its URI must
        /// be set, since RequestUri.OriginalString is read.
        /// </summary>
        public FakeHttpResponseMessage(HttpRequestMessage httpRequestMessage)
        {
            this.Method = httpRequestMessage.Method;
            this.Url = httpRequestMessage.RequestUri.OriginalString;
            this.HttpContent = httpRequestMessage.Content;
            this.Request = httpRequestMessage;
        }

        public HttpMethod Method { get; set; }

        public string Url { get; set; }

        public object Args { get; set; }

        public Type ArgsType { get; set; }

        public HttpContent HttpContent { get; set; }

        public HttpRequestMessage Request { get; set; }
    }

    /// <summary>
    /// Keeps no state between calls, so each result stands alone and the call order does not
    /// matter.
    /// </summary>
    internal class FakeHttpClient
    {
        public FakeHttpResponseMessage PostAsync(string url, HttpContent content)
        {
            return new FakeHttpResponseMessage(HttpMethod.Post, url, content);
        }

        public FakeHttpResponseMessage GetAsync(string url)
        {
            return new FakeHttpResponseMessage(HttpMethod.Get, url);
        }

        /// <summary>
        /// Args is kept as passed and no JSON is produced, so serialization is left to whoever
        /// inspects the result.
        /// </summary>
        public FakeHttpResponseMessage PostAsJsonAsync<T>(string url, T args)
        {
            return new FakeHttpResponseMessage(HttpMethod.Post, url, args, typeof(T));
        }

        public FakeHttpResponseMessage PutAsJsonAsync<T>(string url, T args)
        {
            return new FakeHttpResponseMessage(HttpMethod.Put, url, args, typeof(T));
        }

        /// <summary>
        /// Only this path fills Request, which keeps the original message's headers reachable.
        /// </summary>
        public FakeHttpResponseMessage SendAsync(HttpRequestMessage httpRequestMessage)
        {
            return new FakeHttpResponseMessage(httpRequestMessage);
        }

        public FakeHttpResponseMessage DeleteAsync(string url)
        {
            return new FakeHttpResponseMessage(HttpMethod.Delete, url);
        }
    }
}
