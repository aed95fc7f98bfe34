/*
 * Keeps this manager's SignalR connections and HTTP accessors and relays their events. It holds
 * one connection to the main service and one connection per box server, keyed by SignalR URL in
 * _signalrClientList, which is guarded by _boxServerSignalRLock. Box server API accessors sit in a
 * separate map keyed by API URL. Most incoming events are handed to pool tasks. Those tasks turn
 * box ids into box numbers, first from _fBoxCacheManager and then from the main server, before
 * raising the public events. Reconnect handlers detach and stop the failed client, forget it, and
 * then raise a disconnect event so a caller can rebuild the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ObbeNia.Contract;
using ObbeNia.Contract.Entity;
using ObbeNia.NetHttp;
using ObbeNia.SignalREventArgs;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        /// <summary>
        /// Each box server client has its handlers detached before it is disposed, so late
        /// callbacks do not reach a manager that is shutting down. Every client has its own try
        /// block, so a failure on one client is logged and the remaining clients are still
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (var csClient in _signalrClientList.Values)
            {
                try
                {
                    csClient.HeartbeatResponseEvent -= ClientHeartbeatResponseEvent;
                    csClient.DMonUpdateValueEvent -= ClientDMonUpdateValueEvent;
                    csClient.BoxConnectionStateChangeEvent -= ClientBoxConnectionStateChangeEvent;
                    csClient.ServerInitializeEvent -= ClientServerInitializeEvent;
                    csClient.DMonDefAddEvent -= ClientDMonDefAddEvent;
                    csClient.DMonDefUpdateEvent -= ClientDMonDefUpdateEvent;
                    csClient.DMonDefRemoveEvent -= ClientDMonDefRemoveEvent;

                    csClient.DMonGroupAddEvent -= ClientDMonGroupAddEvent;
                    csClient.DMonGroupUpdateEvent -= ClientDMonGroupUpdateEvent;
                    csClient.DMonGroupRemoveEvent -= ClientDMonGroupRemoveEvent;

                    csClient.AlarmTriggerEvent -= ClientAlarmTriggerEvent;
                    csClient.AlarmRecoverEvent -= ClientAlarmRecoverEvent;
                    csClient.AlarmConfirmEvent -= Client_AlarmConfirmEvent;

                    csClient.SignalRMessageEvent -= ClientSignalRMessageEvent;
                    csClient.BoxConnectionStateItemEvent -= Client_BoxConnectionStateItemEvent;
                    csClient.DebugMessageEvent -= Client_DebugMessageEvent;
                    csClient.NeedReconnect -= Client_NeedReconnect;
                    csClient.Dispose();
                }
                catch (Exception e)
                {
                    _logger.LogWarning($"Error on disposing cs signalr connection: {e}");
                }
            }
            // The main service client is handled in a separate try block, so errors from the box
            // server loop above cannot stop it from being detached and disposed.
            try
            {
                if (_mainServiceSignalrClient != null)
                {
                    _mainServiceSignalrClient.HeartbeatResponseEvent -= MainServiceSignalrClientHeartbeatResponseEvent;
                    _mainServiceSignalrClient.BoxRegisterEvent -= MainServiceSignalrClientBoxRegisterEvent;
                    _mainServiceSignalrClient.BoxUnRegisterEvent -= MainServiceSignalrClientBoxUnRegisterEvent;

                    _mainServiceSignalrClient.BoxGroupAddEvent -= MainServiceSignalrClient_BoxGroupAddEvent;
                    _mainServiceSignalrClient.BoxGroupUpdateEvent -= MainServiceSignalrClient_BoxGroupUpdateEvent;
                    _mainServiceSignalrClient.BoxGroupRemovedEvent -= MainServiceSignalrClientBoxGroupRemovedEvent;


                    _mainServiceSignalrClient.BoxLocationEvent -= _mainServiceSignalrClient_BoxLocationEvent;

                    _mainServiceSignalrClient.NeedReconnect -= _mainServiceSignalrClient_NeedReconnect;

                    _mainServiceSignalrClient?.Dispose();
                }
            }
            catch (Exception e)
            {
                _logger.LogWarning($"Error on disposing as signalr connection: {e}");
            }
        }

        /// <summary>
        /// Passes main service heartbeat responses through with the original sender and arguments.
        /// </summary>
        private void MainServiceSignalrClientHeartbeatResponseEvent(object sender, EventArgs e)
        {
            MainServerHeartbeartResponse?.Invoke(sender, e);
        }

        public event EventHandler MainServerHeartbeartResponse;

        /// <summary>
        /// A null args fails before any HTTP call is made. A non-success status is raised as
        /// HttpRequestException by EnsureSuccessStatusCode. A successful body is read as a list of
        /// per-box state and alarm counts.
        /// </summary>
        private async Task<IList<BoxStateAlarmDtoV2>> GetBoxStateAlarmCount(BoxCollectionArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var rep = await _mainBoxServerAccessor.CallServerTyped(_boxProcessHelper.GetBoxStateAlarmCount, args).ConfigureAwait(false);
            rep.EnsureSuccessStatusCode();
            return await rep.Content.ReadAsAsync<IList<BoxStateAlarmDtoV2>>();
        }

        public event EventHandler<BoxConnectionStateChangedEventArgs> BoxConnectionStateChanged;

        public event EventHandler<IList<BoxStateEntity>> BoxsConnectStateChanged;

        public event EventHandler<string> MessageEvent;
        public event EventHandler<string> MainServerSignalRDisconnect;

        public event EventHandler BoxServerSignalRDisconnect;

        /// <summary>
        /// Fetches the box registration from the main server, copies it into a cache entry and
        /// stores that entry. It then makes sure the box's communication server has a SignalR
        /// client and an API accessor, so later calls for this box can reach its server.
        /// </summary>
        private async Task<FBoxEntityCache> GetBoxEntityByBoxNo(string boxNo)
        {
            var fBoxEntityCache = new FBoxEntityCache();
            var rep = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetBoxByBoxNo, boxNo)
                .ConfigureAwait(false);
            // A 404 is checked before EnsureSuccessStatusCode, so callers get a BoxException
            // instead of an HttpRequestException for an unknown box number. Every other failure
            // status still throws HttpRequestException.
            if (rep.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxException(boxNo, "Not Found");
            }
            rep.EnsureSuccessStatusCode();
            var registration = await rep.Content.ReadAsAsync<BoxRegistration>().ConfigureAwait(false);
            if (registration?.Box == null)
            {
                throw new BoxException(boxNo, "Box not found.");
            }
            fBoxEntityCache.BoxNo = registration.Box.BoxNo;
            // CommServer may be null, which leaves ApiUrl and SignalRUrl null. ProcessBoxSignalR
            // then skips the connection and the accessor for this box.
            fBoxEntityCache.ApiUrl = registration.Box.CommServer?.ApiBaseUrl;
            fBoxEntityCache.BoxUid = registration.Box.Id;
            fBoxEntityCache.Desc = registration.Alias;
            fBoxEntityCache.SignalRUrl = registration.Box.CommServer?.SignalrUrl;
            fBoxEntityCache.CurrentSessionId = registration.Box.CurrentSessionId;
            fBoxEntityCache.State = registration.Box.ConnectionState;
            fBoxEntityCache.BoxGroupId = registration.Group.Id;
            fBoxEntityCache.BoxRegId = registration.Id;
            // The entry is cached before the connection is set up, so it stays cached even if
            // ProcessBoxSignalR throws afterwards.
            _fBoxCacheManager.AddOrUpdateFBox(fBoxEntityCache);
            await ProcessBoxSignalR(fBoxEntityCache.SignalRUrl, fBoxEntityCache.ApiUrl);
            return fBoxEntityCache;
        }

        internal event EventHandler<SignalRMessageArgs> SignalRStateChanged;

        /// <summary>
        /// Raised from ClientSignalRMessageEvent with this manager as sender, ahead of the public
        /// message event.
        /// </summary>
        private void OnSignalRStateChanged(SignalRMessageArgs e)
        {
            SignalRStateChanged?.Invoke(this, e);
        }

        #region Initialize


        /// <summary>
        /// A SignalR client is opened only when IsCallRestart is true and the URL is non-empty. The
        /// accessor step below runs in every case. Boxes on the same server share one client. For
        /// example, if two boxes report the same SignalR URL, the first call creates and starts the
        /// client and the second call finds it in _signalrClientList and reuses it.
        /// </summary>
        private async Task ProcessBoxSignalR(string signalRUrl, string apiUrl)
        {
            if (IsCallRestart && !string.IsNullOrEmpty(signalRUrl))
            {
                BoxServerSignalRClient signalRClient = null;
                using (await _boxServerSignalRLock.LockAsync())
                {
                    // An existing entry is reused. A missing key or a null entry leads to a new
                    // client.
                    if (_signalrClientList.ContainsKey(signalRUrl))
                        signalRClient = _signalrClientList[signalRUrl];
                    if (signalRClient == null)
                    {
                        // Each new client gets the shared token manager, client id, transports and
                        // the _signalrNeedReconnect setting.
                        signalRClient = new BoxServerSignalRClient(signalRUrl, _tokenManager, _clientId, _loggerFactory,
                            SignalRTransports,_signalrNeedReconnect);

                        signalRClient.HeartbeatResponseEvent += ClientHeartbeatResponseEvent;
                        signalRClient.DMonUpdateValueEvent += ClientDMonUpdateValueEvent;
                        signalRClient.MultiWriteValueEvent += MultiWriteValueEvent;

                        signalRClient.BoxConnectionStateChangeEvent += ClientBoxConnectionStateChangeEvent;
                        signalRClient.ServerInitializeEvent += ClientServerInitializeEvent;
                        signalRClient.DMonDefAddEvent += ClientDMonDefAddEvent;
                        signalRClient.DMonDefUpdateEvent += ClientDMonDefUpdateEvent;
                        signalRClient.DMonDefRemoveEvent += ClientDMonDefRemoveEvent;

                        signalRClient.DMonGroupAddEvent += ClientDMonGroupAddEvent;
                        signalRClient.DMonGroupUpdateEvent += ClientDMonGroupUpdateEvent;
                        signalRClient.DMonGroupRemoveEvent += ClientDMonGroupRemoveEvent;

                        signalRClient.AlarmTriggerEvent += ClientAlarmTriggerEvent;
                        signalRClient.AlarmRecoverEvent += ClientAlarmRecoverEvent;
                        signalRClient.AlarmConfirmEvent += Client_AlarmConfirmEvent;

                        signalRClient.SignalRMessageEvent += ClientSignalRMessageEvent;
                        signalRClient.BoxConnectionStateItemEvent += Client_BoxConnectionStateItemEvent;
                        signalRClient.DebugMessageEvent += Client_DebugMessageEvent;
                        signalRClient.NeedReconnect += Client_NeedReconnect;
                        // Initialize runs only after every handler is attached, so no event raised
                        // during setup or start is missed.
                        signalRClient.Initialize();
                        // The reset event starts unset and is set by ClientServerInitializeEvent
                        // when this server reports that it has initialised, which may happen
                        // while the connection is still starting.
                        _signalRClientEventList[signalRUrl] = new AsyncManualResetEvent(false);
                        // StartConnection is awaited while the lock is held, so other callers for
                        // any URL wait until this connection has started. A failed start takes its
                        // event away again.
                        try
                        {
                            await signalRClient.StartConnection();
                        }
                        catch
                        {
                            _signalRClientEventList.Remove(signalRUrl);
                            throw;
                        }
                        // Reached only after StartConnection succeeds, because a failed start
                        // rethrows above.
                        _logger.LogInformation("connect SignalR servers:" + signalRUrl);
                    }
                    // A new client is stored only after a successful start. An existing client is
                    // simply written back under the same key.
                    _signalrClientList[signalRUrl] = signalRClient;
                }
            }

            // The accessor map is guarded by _boxServerAccessorsLock rather than the async lock,
            // and the same guard is used in ProcessBoxServiceAccess, so both paths add each URL at
            // most once.
            lock (_boxServerAccessorsLock)
            {
                // An empty apiUrl is skipped. Checking with TryGetValue before Add keeps a second
                // box on the same API URL from throwing on a duplicate key.
                if (!string.IsNullOrEmpty(apiUrl) && !_boxServerAccessors.TryGetValue(apiUrl, out _))
                {
                    var boxServiceAccessor = new BoxServerAccessor( _tokenManager, apiUrl, _clientId, _loggerFactory);
                    _boxServerAccessors.Add(apiUrl, boxServiceAccessor);
                }
            }
        }

        /// <summary>
        /// Works like the accessor step of ProcessBoxSignalR for a URL that is already known, but
        /// without the empty check. Repeated calls for the same URL create one accessor only.
        /// </summary>
        private void ProcessBoxServiceAccess(string csUrl)
        {
            lock (_boxServerAccessorsLock)
            {
                if (!_boxServerAccessors.TryGetValue(csUrl, out _))
                {
                    var boxServiceAccessor = new BoxServerAccessor(_tokenManager, csUrl, _clientId, _loggerFactory);
                    _boxServerAccessors.Add(csUrl, boxServiceAccessor);
                }
            }
        }

        #endregion

        /// <summary>
        /// Requires ProcessMainBoxSignalR to have run first. Otherwise _mainServiceSignalrClient is
        /// null and this call throws.
        /// </summary>
        public Task SendMainServerHeartbeart()
        {
            return _mainServiceSignalrClient.SendHeartbeat();
        }

        /// <summary>
        /// The client list is copied under the lock and the heartbeats are sent after the lock is
        /// released. A slow heartbeat therefore does not block ProcessBoxSignalR or
        /// Client_NeedReconnect. With no clients, WhenAll completes at once. If any send fails, the
        /// awaited task throws once all sends have finished.
        /// </summary>
        public async Task SendBoxServerHeartbeart()
        {
            BoxServerSignalRClient[] signalRClients;
            using (await _boxServerSignalRLock.LockAsync())
            {
                signalRClients = _signalrClientList.Select(x => x.Value).ToArray();
            }

            await Task.WhenAll(signalRClients.Select(x => x.SendHeartbeat()));
        }

        /// <summary>
        /// Box server heartbeat responses from any client are merged into the single public
        /// BoxServerHeartbeartResponse event.
        /// </summary>
        private void ClientHeartbeatResponseEvent(object sender, EventArgs e)
        {
            BoxServerHeartbeartResponse?.Invoke(sender, e);
        }

        public event EventHandler BoxServerHeartbeartResponse;

        /// <summary>
        /// Runs when a box server client asks to be reconnected. The async lock is taken
        /// synchronously because event handlers cannot await. The client is detached and stopped.
        /// Removing it from both maps lets the next ProcessBoxSignalR for the same URL build a
        /// fresh client and reset event.
        /// </summary>
        private void Client_NeedReconnect(object sender, DisconnectSingalrEventArgs e)
        {
            using (_boxServerSignalRLock.Lock())
            {
                if (_signalrClientList.ContainsKey(e.Url))
                {
                    var cs = _signalrClientList[e.Url];
                    if (cs != null)
                    {
                        try
                        {
                            cs.HeartbeatResponseEvent -= ClientHeartbeatResponseEvent;
                            cs.DMonUpdateValueEvent -= ClientDMonUpdateValueEvent;
                            cs.BoxConnectionStateChangeEvent -= ClientBoxConnectionStateChangeEvent;
                            cs.ServerInitializeEvent -= ClientServerInitializeEvent;
                            cs.DMonDefAddEvent -= ClientDMonDefAddEvent;
                            cs.DMonDefUpdateEvent -= ClientDMonDefUpdateEvent;
                            cs.DMonDefRemoveEvent -= ClientDMonDefRemoveEvent;

                            cs.DMonGroupAddEvent -= ClientDMonGroupAddEvent;
                            cs.DMonGroupUpdateEvent -= ClientDMonGroupUpdateEvent;
                            cs.DMonGroupRemoveEvent -= ClientDMonGroupRemoveEvent;

                            cs.AlarmTriggerEvent -= ClientAlarmTriggerEvent;
                            cs.AlarmRecoverEvent -= ClientAlarmRecoverEvent;
                            cs.AlarmConfirmEvent -= Client_AlarmConfirmEvent;
                            cs.SignalRMessageEvent -= ClientSignalRMessageEvent;
                            cs.BoxConnectionStateItemEvent -= Client_BoxConnectionStateItemEvent;
                            cs.DebugMessageEvent -= Client_DebugMessageEvent;
                            cs.NeedReconnect -= Client_NeedReconnect;
                            // The client is stopped, not disposed.
                            cs.Stop();
                        }
                        catch (Exception ae)
                        {
                            _logger.LogWarning($@"Error on disposing cs signalr connection: {ae}");
                        }
                        finally
                        {
                            // Removal happens in finally, so an error while detaching or stopping
                            // still leaves no stale entry under this URL.
                            _signalrClientList.Remove(e.Url);
                            _signalRClientEventList.Remove(e.Url);
                        }
                    }
                }
            }

            // Raised after the lock is released, and raised even when the URL was not in the map.
            // The reconnect arguments are passed on as plain EventArgs.
            BoxServerSignalRDisconnect?.Invoke(sender, e);
        }

        private void Client_DebugMessageEvent(object sender, string e)
        {
            // Debug text from any box server client is forwarded with a null sender.
            MessageEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Replaces the main service connection. Any previous client is detached and stopped, then
        /// a new client is built, has its handlers attached, is initialised and is started. The
        /// field is overwritten before StartConnection, so it holds the new client even when the
        /// start throws.
        /// </summary>
        private async Task ProcessMainBoxSignalR()
        {
            if (_mainServiceSignalrClient != null)
            {
                _mainServiceSignalrClient.HeartbeatResponseEvent -= MainServiceSignalrClientHeartbeatResponseEvent;
                _mainServiceSignalrClient.BoxRegisterEvent -= MainServiceSignalrClientBoxRegisterEvent;
                _mainServiceSignalrClient.BoxUnRegisterEvent -= MainServiceSignalrClientBoxUnRegisterEvent;

                _mainServiceSignalrClient.BoxGroupAddEvent -= MainServiceSignalrClient_BoxGroupAddEvent;
                _mainServiceSignalrClient.BoxGroupUpdateEvent -= MainServiceSignalrClient_BoxGroupUpdateEvent;
                _mainServiceSignalrClient.BoxGroupRemovedEvent -= MainServiceSignalrClientBoxGroupRemovedEvent;


                _mainServiceSignalrClient.BoxLocationEvent -= _mainServiceSignalrClient_BoxLocationEvent;

                _mainServiceSignalrClient.NeedReconnect -= _mainServiceSignalrClient_NeedReconnect;
                _mainServiceSignalrClient?.Stop();
            }
            // Uses the same token manager, transports and reconnect setting as the box server
            // clients, with the fixed _mainSignalRUrl.
            _mainServiceSignalrClient = new MainServiceSignalrClient(_tokenManager, _mainSignalRUrl, _loggerFactory, SignalRTransports,_signalrNeedReconnect);

            _mainServiceSignalrClient.HeartbeatResponseEvent += MainServiceSignalrClientHeartbeatResponseEvent;
            _mainServiceSignalrClient.BoxRegisterEvent += MainServiceSignalrClientBoxRegisterEvent;
            _mainServiceSignalrClient.BoxUnRegisterEvent += MainServiceSignalrClientBoxUnRegisterEvent;

            _mainServiceSignalrClient.BoxGroupAddEvent += MainServiceSignalrClient_BoxGroupAddEvent;
            _mainServiceSignalrClient.BoxGroupUpdateEvent += MainServiceSignalrClient_BoxGroupUpdateEvent;
            _mainServiceSignalrClient.BoxGroupRemovedEvent += MainServiceSignalrClientBoxGroupRemovedEvent;

            _mainServiceSignalrClient.BoxLocationEvent += _mainServiceSignalrClient_BoxLocationEvent;

            _mainServiceSignalrClient.NeedReconnect += _mainServiceSignalrClient_NeedReconnect;
            _mainServiceSignalrClient.Initialize();
            await _mainServiceSignalrClient.StartConnection();
        }

        /// <summary>
        /// Detaches and stops the main client but leaves it in the field. A later
        /// ProcessMainBoxSignalR replaces it. Subscribers receive only the URL string as the event
        /// payload.
        /// </summary>
        private void _mainServiceSignalrClient_NeedReconnect(object sender, DisconnectSingalrEventArgs e)
        {
            if (_mainServiceSignalrClient != null)
            {
                _mainServiceSignalrClient.HeartbeatResponseEvent -= MainServiceSignalrClientHeartbeatResponseEvent;
                _mainServiceSignalrClient.BoxRegisterEvent -= MainServiceSignalrClientBoxRegisterEvent;
                _mainServiceSignalrClient.BoxUnRegisterEvent -= MainServiceSignalrClientBoxUnRegisterEvent;

                _mainServiceSignalrClient.BoxGroupAddEvent -= MainServiceSignalrClient_BoxGroupAddEvent;
                _mainServiceSignalrClient.BoxGroupUpdateEvent -= MainServiceSignalrClient_BoxGroupUpdateEvent;
                _mainServiceSignalrClient.BoxGroupRemovedEvent -= MainServiceSignalrClientBoxGroupRemovedEvent;


                _mainServiceSignalrClient.BoxLocationEvent -= _mainServiceSignalrClient_BoxLocationEvent;

                _mainServiceSignalrClient.NeedReconnect -= _mainServiceSignalrClient_NeedReconnect;
                _mainServiceSignalrClient?.Stop();
            }

            MainServerSignalRDisconnect?.Invoke(sender, e.Url);
        }

        /// <summary>
        /// Cache first. On a miss the box is loaded from the main server, which also caches it and
        /// connects to its box server.
        /// </summary>
        private async Task<FBoxEntityCache> GetBoxEntity(string boxNo)
        {
            var entity = _fBoxCacheManager.GetFBoxEntity(boxNo);
            if (entity == null)
                entity = await GetBoxEntityByBoxNo(boxNo).ConfigureAwait(false);
            if (entity == null)
                throw new BoxException(boxNo, "Box not found.");
            return entity;
        }

        /// <summary>
        /// A new argument instance is built from the received values and raised on a pool task, so
        /// subscribers do not hold up the SignalR receive callback.
        /// </summary>
        private void _mainServiceSignalrClient_BoxLocationEvent(object sender, BoxLocationArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                var args = new BoxLocationArgs(e.BoxId, e.BoxNo, e.Latitude, e.Longitude, e.Radius, e.Address); 
                OnBoxLocationChanged?.Invoke(null, args);
            }
            );
        }

        /// <summary>
        /// When a group is removed on the server, every cached box entity in that group is dropped
        /// from the cache on a pool task.
        /// </summary>
        private void MainServiceSignalrClientBoxGroupRemovedEvent(object sender, BoxGroupSignalRArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                _fBoxCacheManager.RemoveFBoxEntityByGroupId(e.BoxGroupId);
            });
        }
        private void MainServiceSignalrClient_BoxGroupUpdateEvent(object sender, BoxGroupSignalRArgs e)
        {
        }
        private void MainServiceSignalrClient_BoxGroupAddEvent(object sender, BoxGroupSignalRArgs e)
        {
        }
        /// <summary>
        /// Runs synchronously, unlike most other handlers. The entity is looked up before it is
        /// removed so its box number can still be reported. If it was not cached, the box cache
        /// keyed by id is tried instead. If neither knows the box, no unregister event is raised.
        /// </summary>
        private void MainServiceSignalrClientBoxUnRegisterEvent(object sender, BoxSignalRArgs e)
        {
            var entity = _fBoxCacheManager.GetFBoxEntityByBoxUid(e.BoxUid);
            _fBoxCacheManager.RemoveFBoxEntityByUid(e.BoxUid);
            var boxNo = entity?.BoxNo ?? _fBoxCacheManager.GetBoxCache(e.BoxUid)?.BoxNo;
            if (boxNo != null)
            {
                OnBoxUnregisterEvent?.Invoke(null, new BoxUnRegisterArgs(boxNo, e.BoxUid));
            }
        }

        /// <summary>
        /// Resolves the box number from the server on a pool task, because GetBoxNo blocks.
        /// </summary>
        private Task MainServiceSignalrClientBoxRegisterEventCore(BoxSignalRArgs e)
        {
            return Task.Factory.StartNew(() =>
            {
                // GetBoxNo can throw, for example on a 403 or a timeout. In that case no register
                // event is raised and the exception remains in the returned task.
                OnBoxRegisterEvent?.Invoke(null, new BoxRegisterArgs(GetBoxNo(e.BoxUid), e.BoxUid));
            });
        }

        private void MainServiceSignalrClientBoxRegisterEvent(object sender, BoxSignalRArgs e)
        {
            // The returned task is not awaited, so the SignalR callback returns at once.
            MainServiceSignalrClientBoxRegisterEventCore(e);
        }

        private void ClientDMonGroupRemoveEvent(object sender, DMonGroupRemoveSignalRArgs e)
        {
        }

        private void ClientDMonGroupUpdateEvent(object sender, DMonGroupAddOrUpdateSignalRArgs e)
        {

        }

        private void ClientDMonGroupAddEvent(object sender, DMonGroupAddOrUpdateSignalRArgs e)
        {
        }

        /// <summary>
        /// The work is moved to a pool task because the Core method can block on a synchronous HTTP
        /// call in GetBoxNo.
        /// </summary>
        private void ClientDMonDefRemoveEvent(object sender, DMonDefRemoveSignalRArgs e)
        {
            Task.Factory.StartNew(s =>
            {
                ClientDMonDefRemoveEventCore(e);
            } , e);
        }

        /// <summary>
        /// The box number comes from the cached entity when present, and otherwise from GetBoxNo.
        /// Lookup failures are logged only at trace level. If no number is found, the string stays
        /// empty and no event is raised. For example, an uncached box whose lookup times out raises
        /// nothing.
        /// </summary>
        private void ClientDMonDefRemoveEventCore(DMonDefRemoveSignalRArgs e)
        {
            var boxNo = string.Empty;
            var entity = _fBoxCacheManager.GetFBoxEntityByBoxUid(e.BoxUid);
            if (entity != null)
                boxNo = entity.BoxNo;
            else
            {
                try
                {
                    boxNo = GetBoxNo(Convert.ToInt64(e.BoxUid));
                }
                catch (Exception exception)
                {
                    _logger.LogTrace(exception.ToString());
                }
            }

            if (!string.IsNullOrEmpty(boxNo))
            {
                OnDMonUnregisterEvent?.Invoke(null,
                    new DMonDefUnregisterArgs(boxNo, e.RemoveDMonDefUids));
            }
        }

        private void ClientDMonDefUpdateEvent(object sender, DMonDefAddOrUpdateSignalRArgs e)
        {
        }

        private void ClientDMonDefAddEvent(object sender,
            DMonDefAddOrUpdateSignalRArgs e)
        {
            Task.Factory.StartNew(s =>
            {
                ClientDMonDefAddEventCore(e);
            }, e);
        }

        /// <summary>
        /// Same resolution as ClientDMonDefRemoveEventCore, raising OnDMonRegisterEvent for a
        /// single definition uid. Being internal, it can also be called directly, without the pool
        /// task.
        /// </summary>
        internal void ClientDMonDefAddEventCore(DMonDefAddOrUpdateSignalRArgs e)
        {
            var entity = _fBoxCacheManager.GetFBoxEntityByBoxUid(e.BoxUid);
            string boxNo = string.Empty;
            if (entity != null)
                boxNo = entity.BoxNo;
            else
            {
                try
                {
                    boxNo = GetBoxNo(Convert.ToInt64(e.BoxUid));
                }
                catch (Exception exception)
                {
                    _logger.LogTrace(exception.ToString());
                }
            }

            if (!string.IsNullOrEmpty(boxNo))
            {
                OnDMonRegisterEvent?.Invoke(null,
                    new DMonRegisterArgs(boxNo, e.DMonDefUid));
            }
        }

        private async Task ClientServerInitializeEventCore(string url)
        {
            if (_signalRClientEventList.ContainsKey(url))
            {
                _signalRClientEventList[url].Set();
            }
        }

        /// <summary>
        /// Sets the reset event that ProcessBoxSignalR created for this URL. A URL with no entry,
        /// for example one that Client_NeedReconnect has already removed, is ignored. Setting an
        /// event that is already set changes nothing.
        /// </summary>
        private void ClientServerInitializeEvent(object sender, string url)
        {
            if (_signalRClientEventList.ContainsKey(url))
            {
                _signalRClientEventList[url].Set();
            }
        }

        /// <summary>
        /// Only boxes in the entity cache raise an event, and unknown box uids are dropped. For an
        /// Online transition the cached session id is updated first, so handlers see the new
        /// session.
        /// </summary>
        private void ClientBoxConnectionStateChangeEvent(object sender, BoxStateChangeSignalRArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                var entity = _fBoxCacheManager.GetFBoxEntityByBoxUid(e.BoxUid);
                if (entity != null)
                {
                    var boxNo = entity.BoxNo;
                    if (e.NewState == BoxConnectionState.Online)
                    {
                        _fBoxCacheManager.UpdateSessionIdByBoxUid(e.BoxUid, e.BoxSessionId);
                    }
                    BoxConnectionStateChanged?.Invoke(null, new BoxConnectionStateChangedEventArgs(boxNo, e.OldState, e.NewState));
                }
            });

        }

        /// <summary>
        /// The internal state event is raised before the public message event. Both run
        /// synchronously on the calling thread.
        /// </summary>
        private void ClientSignalRMessageEvent(object sender, SignalRMessageArgs e)
        {
            OnSignalRStateChanged(e);
            OnSignalRMessageEvent?.Invoke(null, e);
        }

        #region SubCall

        /// <summary>
        /// Blocking lookup of a box number by id. The box cache is tried first. Otherwise the main
        /// server is queried, with a 2-second limit on the request and a 5-second limit on reading
        /// the body; TimeSpan(0,0,0,2) means 0 days, 0 hours, 0 minutes and 2 seconds. Because
        /// .Result is used, request and read failures arrive wrapped in AggregateException.
        /// </summary>
        private string GetBoxNo(long id)
        {
            var info = _fBoxCacheManager.GetBoxCache(id);
            if (info != null)
            {
                return info.BoxNo;
            }
            var args = new
            {
                boxId = id
            };
            using CancellationTokenSource tokenSource = new CancellationTokenSource(new TimeSpan(0,0,0,2));
            var r = _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetBoxInfo, args, null, tokenSource.Token)
                .Result;
            // A 403 is mapped to BoxException before EnsureSuccessStatusCode, so it is reported as
            // a missing box and not as an HTTP error.
            if (r.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new BoxException("box is not exists,please check box");
            }
            r.EnsureSuccessStatusCode();
            using CancellationTokenSource readTokenSource = new CancellationTokenSource(new TimeSpan(0, 0, 0, 5));
            var box = r.Content.ReadAsAsync<FBox>(readTokenSource.Token).Result;
            // The result is cached, so later lookups for the same id return without an HTTP call.
            _fBoxCacheManager.AddOrUpdateFBoxEntity(new FBoxCache()
            {
                BoxId = id,
                BoxNo = box.BoxNo
            });
            return box.BoxNo;
        }

        #endregion
    }
}
