/*
 * Turns caller-built request descriptions into real HTTP calls against one server base address and
 * returns the raw response. Each CallServerTyped overload packs its arguments into one object and
 * wraps the caller's delegate. All of them end in the cancellable CallServer loop. That loop runs
 * the delegate against a shared FakeHttpClient to get the method, URL and body. It then adds an
 * optional session header and a bearer token, and retries with a refreshed token after a 401
 * answer. The cached access token is shared by every call on the instance.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ObbeNia.NetHttp;

namespace ObbeNia
{
    /// <summary>
    /// 向盒子服务器发送请求
    /// </summary>
    internal class BoxServerAccessor
    {
        private readonly string _clientId;
        private readonly string _subBoxServerUrl;
        /// <summary>
        /// One HttpClient serves the whole instance; its base address lets the URLs from the
        /// request descriptions be relative.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient();
        private readonly TokenManager _tokenManager;
        private readonly ILogger<BoxServerAccessor> _logger;
        private readonly FakeHttpClient _fakeHttpClient = new FakeHttpClient();

        /// <summary>
        /// This is null until the first request, is filled lazily in CallServer and is replaced
        /// after each 401 answer.
        /// </summary>
        private string _accessToken;

        public BoxServerAccessor(TokenManager tokenManager, string subBoxServerUrl, string clientId, ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<BoxServerAccessor>();
            _tokenManager = tokenManager;
            _subBoxServerUrl = subBoxServerUrl;
            _clientId = clientId;

            _httpClient.BaseAddress = new Uri(_subBoxServerUrl);

            // As a default header it goes out on every request this instance sends, retries
            // included.
            _httpClient.DefaultRequestHeaders.Add("X-FBox-ClientId", _clientId);
        }

        public async Task<HttpResponseMessage> CallServerTyped<T1>(Func<FakeHttpClient, T1, FakeHttpResponseMessage> fun,
            T1 args1, int? sessionId = null)
        {
            return await CallServerTyped(fun, args1, CancellationToken.None, sessionId);
        }

        public Task<HttpResponseMessage> CallServerTyped<T1>(Func<FakeHttpClient, T1, FakeHttpResponseMessage> fun,
            T1 args, CancellationToken ct, int? sessionId = null)
        {
            return CallServer(
                (client, arg) =>
                {
                    return fun(client, (T1)arg);
                }, args, ct, sessionId);
        }

        /// <summary>
        /// This overload takes no cancellation token, so the call below resolves to the CallServer
        /// overload that uses CancellationToken.None.
        /// </summary>
        public Task<HttpResponseMessage> CallServerTyped<T1, T2, T3>(
            Func<FakeHttpClient, T1, T2, T3, FakeHttpResponseMessage> fun,
            T1 args1, T2 args2, T3 args3, int? sessionId = null)
        {
            return CallServer(
                (client, arg) =>
                {
                    // The cast holds because the object passed in is always the Tuple.Create
                    // result built just below.
                    var argsTuple = (Tuple<T1, T2, T3>)arg;
                    return fun(client, argsTuple.Item1, argsTuple.Item2, argsTuple.Item3);
                },
                Tuple.Create(args1, args2, args3), sessionId
            );
        }

        public async Task<HttpResponseMessage> CallServer(Func<FakeHttpClient, object, FakeHttpResponseMessage> fun, object d, int? sessionId = null)
        {
            return await CallServer(fun, d, CancellationToken.None, sessionId);
        }

        public async Task<HttpResponseMessage> CallServer(Func<FakeHttpClient, object, FakeHttpResponseMessage> fun, object d, CancellationToken ct, int? sessionId = null)
        {
            try
            {
                while (true)
                {
                    // The delegate runs again on each pass so that a fresh HttpRequestMessage is
                    // built, because HttpClient does not send the same request message twice.
                    var fakeRequest = fun(_fakeHttpClient, d);
                    var request = new HttpRequestMessage(fakeRequest.Method, fakeRequest.Url);
                    if (sessionId != null)
                    {
                        request.Headers.Add("X-FBox-Session", sessionId.ToString());
                    }
                    request.Headers.Authorization =
                        new AuthenticationHeaderValue("Bearer", _accessToken ?? (_accessToken = await _tokenManager.GetToken(_accessToken)));
                    request.Content = fakeRequest.Args == null
                        ? null
                        : new ObjectContent(fakeRequest.ArgsType ?? throw new NotSupportedException(), fakeRequest.Args,
                            new JsonMediaTypeFormatter());

                    var response = (await _httpClient.SendAsync(request, ct));

                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response.Dispose();
                        request.Dispose();
                        // After disposing the rejected pair the loop waits two seconds, hands the
                        // rejected token to GetToken and tries again. There is no attempt limit,
                        // so the loop ends only on a non-401 response or an exception.
                        await Task.Delay(new TimeSpan(0, 0, 0, 2), ct).ConfigureAwait(false);
                        _accessToken = await _tokenManager.GetToken(_accessToken);
                        continue;
                    }
                    return response;
                }
            }
            catch(LoginFailedException)
            {
                // This is rethrown unchanged so callers can tell a failed login apart from the
                // wrapped errors below.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, including cancellation through ct, is logged and rethrown as
                // a plain Exception whose message holds the client id and the full text of the
                // original exception.
                _logger.LogWarning(nameof(BoxServerAccessor) + ":" + e.Message);
                throw new Exception($"{nameof(BoxServerAccessor)}:{_clientId}:{e}");
            }
        }
    }
}
