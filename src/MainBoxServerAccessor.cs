/*
 * Calls the main box service over HTTP with a bearer token and retries after 401 responses. Three
 * convenience overloads adapt typed, argument-free and JSON-deserializing callers onto the core
 * CallServer. The core method asks a delegate to describe the request with the shared
 * FakeHttpClient, then builds and sends the real request. When the server rejects the token, it
 * replaces the one cached in _accessToken.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ObbeNia.NetHttp;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace ObbeNia
{
    class MainBoxServerAccessor
    {
        private readonly string _boxMainUrl;

        private readonly TokenManager _tokenManager;


        private readonly ILogger<MainBoxServerAccessor> _logger;

        private string _accessToken;

        private readonly HttpClient _httpClient = new HttpClient();

        private readonly FakeHttpClient _fakeHttpClient = new FakeHttpClient();

        public MainBoxServerAccessor(TokenManager tokenManager, string boxMainUrl, ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<MainBoxServerAccessor>();
            _tokenManager = tokenManager;
            _boxMainUrl = boxMainUrl;

            _httpClient.BaseAddress = new Uri(_boxMainUrl);
        }

        public async Task<HttpResponseMessage> CallServerTyped<T>(Func<FakeHttpClient, T, FakeHttpResponseMessage> fun, T d, int? sessionId = null)
        {
            // The boxed argument is cast back to T inside the lambda, so the delegate receives its
            // own type.
            return await CallServer((client, arg) => fun(client, (T)arg), d, sessionId);
        }

        public async Task<HttpResponseMessage> CallServer(Func<FakeHttpClient, FakeHttpResponseMessage> fun, int? sessionId = null)
        {
            // Passes null as the argument, so any request body comes only from the description's
            // HttpContent or Args.
            return await CallServer((client, arg) => fun(client), null, sessionId);
        }

        public async Task<TResult> CallServer<TResult>(Func<FakeHttpClient, FakeHttpResponseMessage> fun, int? sessionId = null)
        {
            // Reads the body of whatever response the core method returns and deserializes it with
            // Json.NET. Only 401 is retried there, so other error statuses also reach this step.
            return JsonConvert.DeserializeObject<TResult>(await (await CallServer((client, arg) => fun(client), null, sessionId)).Content.ReadAsStringAsync());
        }
        public async Task<HttpResponseMessage> CallServer(Func<FakeHttpClient, object, FakeHttpResponseMessage> fun, object d, int? sessionId = null, CancellationToken ct = default)
        {
            while (true)
            {
                try
                {
                    var fakeRequest = fun(_fakeHttpClient, d);

                    var request = new HttpRequestMessage(fakeRequest.Method, fakeRequest.Url);
                    if (sessionId.HasValue)
                    {
                        request.Headers.Add("X-BrivaFen-Session", sessionId.ToString());
                    }
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken ?? (_accessToken = await _tokenManager.GetToken(_accessToken)));

                    // Ready-made HttpContent takes precedence over Args. With neither, the request
                    // is sent without a body.
                    if (fakeRequest.HttpContent != null)
                    {
                        request.Content = fakeRequest.HttpContent;
                    }
                    else if (fakeRequest.Args != null)
                    {
                        if (fakeRequest.ArgsType == null)
                        {
                            throw new NotSupportedException();
                        }

                        request.Content = new ObjectContent(fakeRequest.ArgsType, fakeRequest.Args, new JsonMediaTypeFormatter());
                    }
                    else
                    {
                        request.Content = null;
                    }

                    var response = await _httpClient.SendAsync(request, ct);

                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // The rejected response and request are disposed before the retry. The
                        // loop then calls the delegate again to build a new request, because a
                        // sent HttpRequestMessage cannot be sent again.
                        response.Dispose();
                        request.Dispose();
                        await Task.Delay(new TimeSpan(0, 0, 0, 2)).ConfigureAwait(false);
                        _accessToken = await _tokenManager.GetToken(_accessToken);
                        continue;
                    }

                    return response;
                }
                catch (LoginFailedException)
                {
                    throw;
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    // Rethrown unchanged only when the caller asked to cancel. A
                    // TaskCanceledException from an HttpClient timeout, with ct not cancelled,
                    // falls through to the wrapping handler below.
                    throw;
                }
                catch (Exception e)
                {
                    _logger.LogError("MainBoxServerAccessor:" + e.Message);
                    // Other exceptions than LoginFailedException and the caller's cancellation
                    // are logged and rewrapped with the full text.
                    throw new Exception($"{nameof(BoxServerAccessor)}:{e}");
                }
            }
        }

    }
}
