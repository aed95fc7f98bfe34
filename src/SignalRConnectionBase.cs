/*
 * Owns one SignalR HubConnection: creates it, attaches the bearer token, starts it and reconnects
 * it. Initialize must run before starting, stopping or forcing a reconnect. With auto-reconnect, a
 * background worker waits on _connect, which StartConnection and HubConnectionClosed set, and
 * retries starts with growing delays. Without auto-reconnect, StartConnection connects once and
 * connection errors are reported through NeedReconnect. A 401 seen on any path sets _getNewToken,
 * so the next start fetches a fresh token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Microsoft.AspNet.SignalR.Client.Infrastructure;
using Microsoft.AspNet.SignalR.Client.Transports;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
namespace ObbeNia
{
    abstract class SignalRConnectionBase
    {
        private readonly string _clientId;
        private readonly ILogger<SignalRConnectionBase> _logger;
        private readonly TokenManager _tokenManager;

        private string _accessToken;
        private bool _disposed;
        /// <summary>
        /// Set when any path sees a 401; the next start then asks TokenManager for a fresh token
        /// before attaching it.
        /// </summary>
        private bool _getNewToken;
        private HubConnection _hubConnection;
        /// <summary>
        /// Counts consecutive failed starts in the worker. It sets the next delay and is zeroed
        /// after a successful start.
        /// </summary>
        private int _retrycount;
        private readonly AutoTransport _transport;
        private readonly bool _autoReconnect;
        private readonly SignalRServerType _type;

        protected abstract void SubscribeHubEvents(HubConnection conn);

        /// <summary>
        /// A manual-reset event that the worker waits on. It stays set, so the worker loop keeps
        /// retrying, until a start succeeds and resets it.
        /// </summary>
        private readonly AsyncManualResetEvent _connect = new AsyncManualResetEvent();

        protected SignalRConnectionBase(string url, TokenManager tokenManager, string clientId,
            ILoggerFactory loggerFactory, SignalRTransportType signalRTransports, bool autoReconnect, SignalRServerType type)
        {
            this._logger = loggerFactory.CreateLogger<SignalRConnectionBase>();
            Url = url;
            _tokenManager = tokenManager;
            _clientId = clientId;
            _autoReconnect = autoReconnect;
            _type = type;


            // AutoNegotiate leaves _transport null so that Start negotiates a transport itself.
            // Otherwise the enum is read as bit flags.
            if (signalRTransports == SignalRTransportType.AutoNegotiate)
            {
                _transport = null;
            }
            else
            {
                var httpClient = new DefaultHttpClient();

                var clientTransports = new List<IClientTransport>();

                // Transports are added server-sent events first, then long polling. A value with
                // both bits set yields both; one bit yields only that transport.
                if (((int)signalRTransports & (int)SignalRTransportType.ServerSentEvents) > 0)
                {
                    clientTransports.Add(new ServerSentEventsTransport(httpClient));
                }

                if (((int)signalRTransports & (int)SignalRTransportType.LongPolling) > 0)
                {
                    clientTransports.Add(new LongPollingTransport(httpClient));
                }

                _transport = new AutoTransport(httpClient,clientTransports);
            }

        }

        public string Url { get; }

        public event EventHandler<SignalRMessageArgs> SignalRMessageEvent;
        public void Initialize()
        {
            // With a client id the connection gets a cid query string; with null it gets none.
            _hubConnection = _clientId == null ? new HubConnection(Url) : new HubConnection(Url, "cid=" + _clientId);

            _hubConnection.Closed += HubConnectionClosed;
            _hubConnection.StateChanged += HubConnectionStateChanged;
            _hubConnection.Error += HubConnectionError;
            _hubConnection.Reconnected += HubConnectionReconnected;
            // The subclass subscribes after the lifecycle events are wired and before any start,
            // because hub proxies must be created before the connection starts.
            SubscribeHubEvents(_hubConnection);
            if (_autoReconnect)
            {
                // The worker runs for the object's lifetime but does nothing until StartConnection
                // or a close sets _connect.
                Task.Run(ConnectSignalRWorker);
            }

        }

        public async Task StartConnection()
        {
            if (_autoReconnect)
            {
                _connect.Set();
            }
            else
            {
                await ConnectSignalR();
            }
        }
        private async Task GetNewToken()
        {
            var retryCount = 0;
            while (true)
            {
                try
                {
                    _accessToken = await _tokenManager.GetToken(_accessToken);
                    break;
                }
                catch (LoginFailedException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    _logger.LogError($"{Url}|{_clientId} Failed to get new token: {e}");
                    // The delay grows by one second per failure: 0 ms, then 1000 ms, 2000 ms and
                    // so on. From the 302nd failure (301 * 1000 = 301000 > 300000) it drops to
                    // 5000 ms and stays there, because retryCount keeps growing.
                    var retrySpan = retryCount++ * 1000;
                    if (retrySpan > 300000)
                    {
                        retrySpan = 5000;
                    }
                    await Task.Delay(retrySpan);
                }
            }
        }
        async Task ConnectSignalR()
        {
            if (!_disposed)
            {
                // Without auto-reconnect, a 401 sets _getNewToken and retries once with a fresh
                // token; a 401 that comes with a fresh token is thrown. The flag is never cleared
                // here, so later starts always refresh the token.
                if (_accessToken == null || _getNewToken)
                {
                    await GetNewToken();
                }
                try
                {
                    _hubConnection.Headers["Authorization"] = "Bearer " + _accessToken;
                    if (_transport == null)
                    {
                        await _hubConnection.Start();
                    }
                    else
                    {
                        await _hubConnection.Start(_transport);
                    }
                }
                catch (Exception e)
                {
                    if (e.GetBaseException().Message?.Contains("401") == true && !_getNewToken)
                    {
                        _getNewToken = true;
                        await ConnectSignalR();
                    }
                    else
                    {
                        throw e;
                    }
                }
            }
        }
        async Task ConnectSignalRWorker()
        {
            while (true)
            {
                if (_disposed)
                {
                    break;
                }

                // Blocks until _connect is set. The event stays set after a failure, so the loop
                // retries without another signal.
                await _connect.WaitAsync();

                try
                {
                    // A failed login is logged and retried like a failed start, so the worker
                    // keeps running.
                    if (_accessToken == null || _getNewToken)
                    {
                        await GetNewToken();
                    }
                    _hubConnection.Headers["Authorization"] = "Bearer " + _accessToken;
                    if (_transport == null)
                    {
                        await _hubConnection.Start();
                    }
                    else
                    {
                        await _hubConnection.Start(_transport);
                    }

                    // After a successful start, the retry count and token flag are cleared and
                    // _connect is reset, so the worker waits until the next close.
                    _retrycount = 0;
                    _getNewToken = false;
                    _connect.Reset();
                }
                catch (Exception e)
                {
                    _logger.LogError($"{Url}|{_clientId} Error connecting signalr: {e}");
                    if (e.GetBaseException().Message?.Contains("401") == true)
                    {
                        this._getNewToken = true;
                    }
                    // Same schedule as GetNewToken. The first failure retries at once, the fifth
                    // waits 4000 ms, and from the 302nd failure each wait is 5000 ms.
                    var retrySpan = _retrycount++ * 1000;
                    if (retrySpan > 300000)
                    {
                        retrySpan = 5000;
                    }
                    if (retrySpan > 0)
                    {
                        await Task.Delay(retrySpan);
                    }
                }
            }
        }

        private void HubConnectionReconnected()
        {
            _logger.LogInformation(Url + "|" + _clientId + " reconnected.");
        }
        private void HubConnectionError(Exception ex)
        {
            _logger.LogError($"{Url}|{_clientId} hub connection error: {ex}");

            if (ex.GetBaseException().Message.Contains("401"))
            {
                this._getNewToken = true;
            }

            if (ex is SlowCallbackException)
            {
                //ignore
                return;
            }


            if (!_autoReconnect)
            {
                // Without auto-reconnect, the owner is told through NeedReconnect and must
                // reconnect the connection itself.
                OnNeedReconnect();
            }
            else
            {
                // With auto-reconnect, the connection is stopped, which raises Closed.
                // HubConnectionClosed then sets _connect, and the worker starts the connection
                // again.
                _hubConnection.Stop();
            }
        }

        public event EventHandler<DisconnectSingalrEventArgs> NeedReconnect;

        public void ForceReconnect()
        {
            _hubConnection.Stop();
        }
        private void HubConnectionStateChanged(StateChange stateChange)
        {
            _logger.LogInformation($"{Url}|{_clientId} state changed from {stateChange.OldState} to {stateChange.NewState}");
            SignalRMessageEvent?.Invoke(null,
                new SignalRMessageArgs(Url, _hubConnection.ConnectionId, stateChange.OldState, stateChange.NewState));


            // A start that completes after Stop or Dispose has set _disposed is stopped again at
            // once.
            if (stateChange.NewState == ConnectionState.Connected && _disposed)
            {
                _hubConnection?.Stop();
            }
        }

        private void HubConnectionClosed()
        {
            _logger.LogInformation(Url + "|" + _clientId + " disconnected.");
            // Closed wakes the worker only while the object is live and auto-reconnect is on.
            // After Stop, the worker stays waiting.
            if (!_disposed && _autoReconnect)
            {
                _connect.Set();
            }
        }

        public void Stop()
        {
            _disposed = true;
            // _disposed is set first so the resulting Closed event does not wake the worker.
            // TimeSpan.Zero stops without waiting.
            _hubConnection.Stop(TimeSpan.Zero);
        }

        public void Dispose()
        {
            _disposed = true;
            _hubConnection?.Dispose();
        }

        protected virtual void OnNeedReconnect()
        {
            NeedReconnect?.Invoke(null, new DisconnectSingalrEventArgs(_type, Url));
        }
    }
}
