/*
 * Sends requests to the history service and retries them with a refreshed bearer token after a
 * 401. The caller's delegate uses the shared FakeHttpClient to describe a request. CallServer
 * builds a real HttpRequestMessage from that description, adds an optional session header and the
 * cached token, and sends it. The HttpClient's base address and client id header are set once in
 * the constructor.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ObbeNia.NetHttp;
using Microsoft.Extensions.Logging;


namespace ObbeNia
{
    class HistoryServiceAccessor
    {
        private readonly string _clientId;
        private readonly TokenManager _tokenManager;
        private readonly ILogger<HistoryServiceAccessor> _logger;

        private string _accessToken;

        private readonly HttpClient _httpClient = new HttpClient();

        private readonly FakeHttpClient _fakeHttpClient = new FakeHttpClient();

        public HistoryServiceAccessor(TokenManager tokenManager, string historyUrl, string clientId, ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<HistoryServiceAccessor>();

            _tokenManager = tokenManager;
            _clientId = clientId;

            _httpClient.BaseAddress = new Uri(historyUrl);
            _httpClient.DefaultRequestHeaders.Add("X-BrivaFen-ClientId", _clientId);
        }

        public async Task<HttpResponseMessage> CallServer(Func<FakeHttpClient, object, FakeHttpResponseMessage> fun, object d, int? sessionId = null)
        {
            while (true)
            {
                try
                {
                    // The delegate runs again on every pass of the loop, so each retry builds a
                    // fresh HttpRequestMessage; HttpClient requires this because a message can be
                    // sent only once.
                    var fakeRequest = fun(_fakeHttpClient, d);

                    var request = new HttpRequestMessage(fakeRequest.Method, fakeRequest.Url);
                    if (sessionId.HasValue)
                    {
                        request.Headers.Add("X-BrivaFen-Session", sessionId.ToString());

                    }
                    // The first call fetches a token and caches it in _accessToken. Later calls
                    // reuse that token until a 401 replaces it.
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken ?? (_accessToken = await _tokenManager.GetToken(_accessToken)));

                    if (fakeRequest.Args != null)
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

                    var response = await _httpClient.SendAsync(request);

                    // A 401 waits two seconds, asks TokenManager for a new token given the old
                    // one, and loops. There is no attempt limit, so repeated 401s keep retrying.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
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
                catch (Exception e)
                {
                    // Any other failure, including the NotSupportedException for arguments that
                    // have no type, is logged and rethrown as a plain Exception holding the full
                    // text.
                    _logger.LogWarning("HistoryServiceAccessor:" + e.Message);
                    throw new Exception($"{nameof(BoxServerAccessor)}:{_clientId}:{e}");
                }
            }
        }
    }
}
