/*
 * Routes per-box commands from callers to box servers over HTTP, and turns pushed connection-state
 * and alarm events into filtered Rx streams. Each constructor builds the base URLs and the shared
 * helpers: a cache manager, a token manager, a process helper built on that cache, and accessors
 * for the main and history services. Most box methods resolve the box entity, then get a
 * BoxServerAccessor for its API URL, call it with a BoxProcessHelper delegate plus the box UID and
 * session id, and map selected HTTP status codes to exceptions. The refresh-time and position
 * methods also check the cache first and wait on the box's SignalR event before calling. The MQTT
 * methods skip both of those steps. The observable methods attach handlers to this class's events
 * on subscribe and detach them on dispose.
 */
using System.Net.Http;
using ObbeNia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Reactive.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using ObbeNia.Contract;
using ObbeNia.NetHttp;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using NodaTime;
using NodaTime.Extensions;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        /// <summary>
        /// Transport choice for the SignalR connections; every constructor sets it, and it defaults
        /// to Auto.
        /// </summary>
        public SignalRTransportType SignalRTransports { get; set; }

        private readonly DataTypeHelper _dataTypeHelper = new DataTypeHelper();
        private readonly AsyncLock _boxServerSignalRLock = new AsyncLock();
        /// <summary>
        /// Keyed by a box's SignalR URL. The refresh-time and position methods throw "Box server
        /// not found" when the key is absent, and otherwise await the event, so they block until it
        /// is set.
        /// </summary>
        private readonly Dictionary<string, AsyncManualResetEvent> _signalRClientEventList = new Dictionary<string, AsyncManualResetEvent>();
        private readonly Dictionary<string, BoxServerSignalRClient> _signalrClientList = new Dictionary<string, BoxServerSignalRClient>();
        private readonly BoxProcessHelper _boxProcessHelper;
        private readonly string _clientId;
        /// <summary>
        /// Set only by the constructor that takes csUrl; with the other constructors it stays null.
        /// </summary>
        private readonly string _csUrl;
        private readonly FBoxCacheManager _fBoxCacheManager;
        private readonly string _hdataServerUrl;
        private readonly ILogger<FBoxClientManager> _logger;
        private readonly ILoggerFactory _loggerFactory;
        private readonly string _mainBoxUrl;
        private readonly string _mainSignalRUrl;
        private readonly TokenManager _tokenManager;
        /// <summary>
        /// Starts as true; only the constructor that takes signalrNeedReconnect overrides it.
        /// </summary>
        private readonly bool _signalrNeedReconnect = true;
        private readonly object _boxServerAccessorsLock = new object();
        private Dictionary<string, BoxServerAccessor> _boxServerAccessors = new Dictionary<string, BoxServerAccessor>();
        private readonly HistoryServiceAccessor _historyServiceAccessor;
        private readonly MainBoxServerAccessor _mainBoxServerAccessor;
        private MainServiceSignalrClient _mainServiceSignalrClient;
        private bool IsCallRestart;
        private string subscribeUrl;

        public FBoxClientManager(string idServer, string mainUrl, string hdataServerUrl, ICredentialProvider credentialProvider, string clientId, ILoggerFactory loggerFactory, HttpClient httpClient, SignalRTransportType signalRTransports = SignalRTransportType.Auto)
        {
            SignalRTransports = signalRTransports;
            // A null factory is replaced, so _logger and every accessor always receive a usable
            // factory.
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _logger = _loggerFactory.CreateLogger<FBoxClientManager>();

            _mainBoxUrl = mainUrl.TrimEnd('/') + "/api/client/";
            _mainSignalRUrl = mainUrl.TrimEnd('/') + "/push/client/";
            _hdataServerUrl = hdataServerUrl.TrimEnd('/') + "/api/";
            _clientId = clientId;

            // The cache must exist before BoxProcessHelper, which takes it. The token manager must
            // exist before both accessors, which take it.
            _fBoxCacheManager = new FBoxCacheManager(_loggerFactory);
            _tokenManager = new TokenManager(credentialProvider, idServer, httpClient);
            _boxProcessHelper = new BoxProcessHelper(_fBoxCacheManager);
            _mainBoxServerAccessor = new MainBoxServerAccessor(_tokenManager, _mainBoxUrl, _loggerFactory);
            _historyServiceAccessor = new HistoryServiceAccessor(_tokenManager, _hdataServerUrl, _clientId, _loggerFactory);
        }

        /// <summary>
        /// Runs the public constructor first, then adds the cs URL and the reconnect flag. Readonly
        /// fields may still be assigned here because this is a constructor.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public FBoxClientManager(string idServer, string mainUrl, string hdataServerUrl, string csUrl, ICredentialProvider credentialProvider, string clientId, ILoggerFactory loggerFactory, bool signalrNeedReconnect, HttpClient httpClient, SignalRTransportType signalRTransports = SignalRTransportType.Auto)
            : this(idServer, mainUrl, hdataServerUrl, credentialProvider, clientId, loggerFactory, httpClient, signalRTransports)
        {
            _csUrl = csUrl.TrimEnd('/') + "/api/";
            _signalrNeedReconnect = signalrNeedReconnect;
            // Called only after _csUrl is built, because the normalised URL is what it receives.
            ProcessBoxServiceAccess(_csUrl);
        }

        /// <summary>
        /// Convenience overload that fixes the transport to Auto.
        /// </summary>
        public FBoxClientManager(ICredentialProvider credentialProvider, string idServer, string mainBoxUrl, string mainSignalRUrl, string clientId, HttpClient httpClient, ILoggerFactory loggerFactory = null)
            : this(credentialProvider, idServer, mainBoxUrl, mainSignalRUrl, clientId, SignalRTransportType.Auto, httpClient, loggerFactory)
        {

        }

        /// <summary>
        /// Supplies a fixed history base address. The private constructor then appends "/api/" to
        /// it.
        /// </summary>
        public FBoxClientManager(ICredentialProvider credentialProvider, string idServer, string mainBoxUrl, string mainSignalRUrl, string clientId, SignalRTransportType signalRTransports, HttpClient httpClient, ILoggerFactory loggerFactory = null)
            : this(credentialProvider, idServer, mainBoxUrl, mainSignalRUrl, "http://history.example/", clientId, signalRTransports, httpClient, loggerFactory)
        {

        }

        /// <summary>
        /// Unlike the public constructor, this one takes the REST and push URLs separately.
        /// mainBoxUrl only gets a single trailing slash, with no "/api/client/" suffix.
        /// mainSignalRUrl is stored exactly as given.
        /// </summary>
        private FBoxClientManager(ICredentialProvider credentialProvider, string idServer, string mainBoxUrl, string mainSignalRUrl, string hdataServerUrl, string clientId, SignalRTransportType signalRTransports, HttpClient httpClient, ILoggerFactory loggerFactory = null)
        {
            _mainBoxUrl = mainBoxUrl.TrimEnd('/') + "/";
            idServer = idServer.TrimEnd('/') + "/";
            SignalRTransports = signalRTransports;
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _logger = _loggerFactory.CreateLogger<FBoxClientManager>();

            _mainSignalRUrl = mainSignalRUrl;
            _clientId = clientId;
            _hdataServerUrl = hdataServerUrl.TrimEnd('/') + "/api/";
            _fBoxCacheManager = new FBoxCacheManager(_loggerFactory);
            _tokenManager = new TokenManager(credentialProvider, idServer, httpClient);
            _boxProcessHelper = new BoxProcessHelper(_fBoxCacheManager);
            _mainBoxServerAccessor = new MainBoxServerAccessor(_tokenManager, _mainBoxUrl, _loggerFactory);
            _historyServiceAccessor = new HistoryServiceAccessor(_tokenManager, _hdataServerUrl, _clientId, _loggerFactory);
        }

        /// <summary>
        /// Reads the box's refresh interval as an int.
        /// </summary>
        public async Task<int> GetRefreshTimeConfig(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Uses the cached entity when there is one, and calls GetBoxEntity only when the cache
            // returns null.
            var boxEntity = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ?? 
                            await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            if (boxEntity == null)
            {
                throw new BoxException(args.BoxNo,"Box not found.");
            }

            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(args.BoxNo,"Box server not found.");
            }

            // Waits until the event for this box's SignalR URL is set before making the HTTP call.
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync().ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);

            if (accessor == null)
            {
                // The exception names accessor rather than args, even though the caller did not
                // pass it.
                throw new ArgumentNullException(nameof(accessor));
            }

            // The helper method is passed as a delegate, and the accessor supplies it with the box
            // UID and the current session id.
            var result = await accessor.CallServer(_boxProcessHelper.GetBoxRefreshTime, boxEntity.BoxUid, boxEntity.CurrentSessionId).ConfigureAwait(false);

            // 410 Gone is reported as an unsupported command on this box version. Other
            // non-success codes fall to EnsureSuccessStatusCode, which throws
            // HttpRequestException.
            if (result.StatusCode ==HttpStatusCode.Gone)
            {
                throw new BoxException(args.BoxNo,"Box version not support this command.");
            }

            result.EnsureSuccessStatusCode();
            // The response body is deserialised directly as an int.
            return await result.Content.ReadAsAsync<int>().ConfigureAwait(false);
        }

        /// <summary>
        /// Follows the same lookup, wait and accessor steps as GetRefreshTimeConfig, but sends the
        /// new interval.
        /// </summary>
        public async Task UpdateRefreshTimeConfig(UpdateRefreshTimeArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var boxEntity = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ?? 
                            await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            if (boxEntity == null)
            {
                throw new BoxException(args.BoxNo,"Box not found.");
            }

            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(args.BoxNo,"Box server not found.");
            }

            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync().ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The helper reads boxUid and time from this object to build the route, so do not
            // rename them.
            var updateConfigItem = new
            {
                boxUid = boxEntity.BoxUid,
                time = args.IntervalTime
            };

            // There is no separate 410 check here, so a Gone response surfaces as an
            // HttpRequestException from EnsureSuccessStatusCode.
            var result = await accessor.CallServer(_boxProcessHelper.UpdateBoxRefreshTime, updateConfigItem, boxEntity.CurrentSessionId).ConfigureAwait(false);
            result.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Returns the cell-tower identifiers (cell id, MCC, MNC, LAC) for a box.
        /// </summary>
        public async Task<BoxPosition> GetPositionInfo(BoxArgs args)
        {
            // Created before the argument check. With null args it is simply discarded when the
            // exception is thrown.
            var cell = new BoxPosition();
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var boxEntity = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ?? 
                            await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            if (boxEntity == null)
            {
                throw new BoxException(args.BoxNo,"Box not found.");
            }

            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(args.BoxNo,"Box server not found.");
            }

            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync().ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            var result = await accessor.CallServer(_boxProcessHelper.GetCellInfo, boxEntity.BoxUid, boxEntity.CurrentSessionId).ConfigureAwait(false);
            if (result.StatusCode == HttpStatusCode.Gone)
            {
                throw new BoxException(args.BoxNo,"Box version not support this command.");
            }
            
            // 411 LengthRequired is mapped to a network-type message: position data is refused
            // when the box is not on a 4G or 2G link.
            if (result.StatusCode == HttpStatusCode.LengthRequired)
            {
                throw new BoxException(args.BoxNo,"Net work type is not 4G or 2G");
            }

            result.EnsureSuccessStatusCode();

            // The body is read as an untyped object and accessed through dynamic. The camel-case
            // member names are bound at run time, as are the conversions to BoxPosition's property
            // types.
            dynamic cellInfo = await result.Content.ReadAsAsync<object>().ConfigureAwait(false);
            cell.CellId = cellInfo.cellId;
            cell.Mcc = cellInfo.mcc;
            cell.Mnc = cellInfo.mnc;
            cell.Lac = cellInfo.lac;

            return cell;
        }

        /// <summary>
        /// Asks the main service which features it offers; no box lookup is involved.
        /// </summary>
        public async Task<ICollection<string>> GetFeatures()
        {
            var result = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetFeatures).ConfigureAwait(false);
            // 404 is turned into a FeatureException carrying the numeric status 404, instead of an
            // HttpRequestException.
            if (result.StatusCode == HttpStatusCode.NotFound)
            {
                throw new FeatureException((int)result.StatusCode, ExceptionConstants.FeatureNotSupported);
            }
            result.EnsureSuccessStatusCode();

            return await result.Content.ReadAsAsync<ICollection<string>>().ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public event EventHandler<IList<DataMonitorValueChangedArgs>> DataMonitorValueChanged;

        /// <inheritdoc/>
        public event EventHandler<IList<AlarmTriggerDefinitionArgs>> AlarmTriggered;

        /// <inheritdoc/>
        public event EventHandler<IList<AlarmConfirmDefinitonArgs>> AlarmConfirmed;

        /// <inheritdoc/>
        public event EventHandler<IList<AlarmRecoverDefinitonArgs>> AlarmRecoverd;

        /// <inheritdoc/>
        public event EventHandler<SignalRMessageArgs> OnSignalRMessageEvent;

        /// <inheritdoc/>
        public event EventHandler<BoxRegisterArgs> OnBoxRegisterEvent;

        /// <inheritdoc/>
        public event EventHandler<BoxUnRegisterArgs> OnBoxUnregisterEvent;

        /// <inheritdoc/>
        public event EventHandler<DMonRegisterArgs> OnDMonRegisterEvent;

        /// <inheritdoc/>
        public event EventHandler<DMonDefUnregisterArgs> OnDMonUnregisterEvent;

        /// <inheritdoc/>
        public event EventHandler<IList<BoxConnectionStateItem>> BoxConnectStateChanged;

        /// <inheritdoc/>
        public event EventHandler<SignalREventArgs.BoxLocationArgs> OnBoxLocationChanged;

        /// <summary>
        /// Occurs when [multi write result changed].
        /// </summary>
        public event EventHandler<IList<MultiWriteDmonValueResultDto>> MultiWriteResultChanged;

        /// <inheritdoc/>
        public IObservable<IList<BoxStateChangedEvent>> GetBoxStateChangedObservable(BoxCollectionArgs boxes)
        {
            // This check runs when the method is called, not when the stream is subscribed. A null
            // boxes argument throws NullReferenceException here.
            if (boxes.BoxNos == null)
            {
                throw new NotSupportedException("Not support box ID as argument.");
            }

            // Each subscription attaches its own handler, so two subscribers both receive every
            // matching batch.
            return Observable.Create<IList<BoxStateChangedEvent>>(observer =>
            {
                EventHandler<IList<BoxConnectionStateItem>> handler = (sender, args) =>
                {
                    var changedItems = new List<BoxStateChangedEvent>();

                    foreach (var item in args)
                    {
                        // Items whose BoxNo is not in the requested list are dropped. With BoxNos
                        // {"A"} and a batch for "A" and "B", only "A" is forwarded.
                        if (!boxes.BoxNos.Contains(item.BoxNo))
                        {
                            continue;
                        }

                        // Date is the local time when the event is handled, taken from the system
                        // default time zone. It is not a time reported by the box.
                        var changedItem = new BoxStateChangedEvent
                        {
                            BoxNo = item.BoxNo,
                            ConnectState = item.NewState,
                            Date = SystemClock.Instance.InTzdbSystemDefaultZone().GetCurrentZonedDateTime().ToDateTimeOffset()
                        };

                        changedItems.Add(changedItem);
                    }

                    // Empty batches are not forwarded, so observers only see non-empty lists. The
                    // stream itself never completes or errors.
                    if (changedItems.Count > 0)
                    {
                        observer.OnNext(changedItems);
                    }
                };

                BoxConnectStateChanged += handler;

                // Disposing the subscription detaches the handler. Batches raised after disposal
                // no longer reach this observer.
                return () =>
                {
                    BoxConnectStateChanged -= handler;
                };
            });
        }

        /// <inheritdoc/>
        public IObservable<IList<BoxAlarmEvent>> GetBoxAlarmEventObservable(BoxCollectionArgs boxes)
        {
            // Merges trigger and recover events for the requested boxes into one stream.
            // ActiveState tells the two kinds apart.
            if (boxes.BoxNos == null)
            {
                throw new NotSupportedException("Not support box ID as argument.");
            }

            return Observable.Create<IList<BoxAlarmEvent>>(observer =>
            {
                EventHandler<IList<AlarmTriggerDefinitionArgs>> triggerHandler = (sender, args) =>
                {
                    var triggeredAlarms = new List<BoxAlarmEvent>();

                    foreach (var alarm in args)
                    {
                        if (!boxes.BoxNos.Contains(alarm.BoxNo))
                        {
                            continue;
                        }

                        // AlarmAck is true only when ActRt equals 1.
                        var alarmEvent = new BoxAlarmEvent
                        {
                            ActiveState = BoxAlarmActiveState.Active,
                            AlarmAck = alarm.ActRt == 1,
                            AlarmId = alarm.Uid,
                            AlarmMode = alarm.AlarmMode,
                            AlarmValue = alarm.Value,
                            AlarmText = alarm.Message,
                            BoxNo = alarm.BoxNo,
                            BoxTime = alarm.Timestamp,
                            Date = SystemClock.Instance.InTzdbSystemDefaultZone().GetCurrentZonedDateTime().ToDateTimeOffset(),

                        };

                        triggeredAlarms.Add(alarmEvent);
                    }

                    if (triggeredAlarms.Count > 0)
                    {
                        observer.OnNext(triggeredAlarms);
                    }
                };

                EventHandler<IList<AlarmRecoverDefinitonArgs>> recoverHandler = (sender, args) =>
                {
                    var clearedAlarms = new List<BoxAlarmEvent>();

                    foreach (var alarm in args)
                    {
                        if (!boxes.BoxNos.Contains(alarm.BoxNo))
                        {
                            continue;
                        }

                        // Recover events have no value or text, so those fields stay at their
                        // defaults.
                        var alarmEvent = new BoxAlarmEvent
                        {
                            ActiveState = BoxAlarmActiveState.ReturnToNormal,
                            AlarmId = alarm.Uid,
                            AlarmMode = alarm.AlarmMode,
                            BoxNo = alarm.BoxNo,
                            BoxTime = alarm.Timestamp,
                            Date = SystemClock.Instance.InTzdbSystemDefaultZone().GetCurrentZonedDateTime().ToDateTimeOffset()
                        };

                        clearedAlarms.Add(alarmEvent);
                    }

                    if (clearedAlarms.Count > 0)
                    {
                        observer.OnNext(clearedAlarms);
                    }
                };

                // Both handlers are attached for each subscription and detached together on
                // dispose.
                AlarmRecoverd += recoverHandler;
                AlarmTriggered += triggerHandler;

                return () =>
                {
                    AlarmRecoverd -= recoverHandler;
                    AlarmTriggered -= triggerHandler;
                };
            });
        }

        #region MQTT API's
        /// <summary>
        /// Sends MQTT settings for a box. Unlike the refresh-time and position methods, it neither
        /// consults the cache nor waits on the SignalR event.
        /// </summary>
        public async Task MqttSettings(MqttSettingArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var boxEntity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The whole args object is passed as the typed payload, together with the box's
            // current session id.
            var result = await accessor.CallServerTyped<MqttSettingArgs>(_boxProcessHelper.MqttSettings, args, boxEntity.CurrentSessionId).ConfigureAwait(false);
            if (result.StatusCode == HttpStatusCode.BadRequest)
            {
                //bad requset means got some error code from server when using method of "GetErrorCode" to check what was the error
                var errorCode = result.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                // The server's error code is converted to its ErrorCode description and reported
                // as a BoxException for this box.
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            // 429 is raised as a plain Exception rather than a BoxException, so it carries no box
            // number.
            if (result.StatusCode == (HttpStatusCode)429)//429 too many connections from same client
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            result.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Reads a box's MQTT settings. Status codes are handled the same way as in MqttSettings.
        /// </summary>
        public async Task<MqttSetting> GetMqttSetting(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var boxEntity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            var result = await accessor.CallServerTyped<BoxArgs>(_boxProcessHelper.GetMqttSetting, args, boxEntity.CurrentSessionId).ConfigureAwait(false);
            if (result.StatusCode == HttpStatusCode.BadRequest)
            {
                //bad requset means got some error code from server when using method of "GetErrorCode" to check what was the error
                var errorCode = result.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            if (result.StatusCode == (HttpStatusCode)429)//429 too many connections from same client
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            result.EnsureSuccessStatusCode();
            // The body is deserialised as an MqttSetting only after EnsureSuccessStatusCode has
            // passed.
            return await result.Content.ReadAsAsync<MqttSetting>();
        }

        /// <summary>
        /// Asks the box server to sync the box's data-monitor definitions to MQTT. No body is read
        /// from the response.
        /// </summary>
        public async Task SyncMqttDmonDefs(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var boxEntity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);


            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            var result = await accessor.CallServerTyped<BoxArgs>(_boxProcessHelper.SyncDmonItemToMqtt, args, boxEntity.CurrentSessionId).ConfigureAwait(false);
            if (result.StatusCode == HttpStatusCode.BadRequest)
            {
                //bad requset means got some error code from server when using method of "GetErrorCode" to check what was the error
                var errorCode = result.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            if (result.StatusCode == (HttpStatusCode)429)//429 too many connections from same client
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            result.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Asks the box server to sync the box's alarm definitions to MQTT. Error handling is the
        /// same as the other MQTT calls.
        /// </summary>
        public async Task SyncMqttAlarms(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var boxEntity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            var result = await accessor.CallServerTyped<BoxArgs>(_boxProcessHelper.SyncAlarmItemToMqtt, args, boxEntity.CurrentSessionId).ConfigureAwait(false);
            if (result.StatusCode == HttpStatusCode.BadRequest)
            {
                //bad requset means got some error code from server when using method of "GetErrorCode" to check what was the error
                var errorCode = result.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            if (result.StatusCode == (HttpStatusCode)429)//429 too many connections from same client
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            result.EnsureSuccessStatusCode();
        }
        #endregion

        /// <summary>
        /// Hands the call straight to the token manager; this class adds no logic of its own.
        /// </summary>
        public Task<IList<Claim>> GetUserInfo()
        {
            return _tokenManager.GetUserInfo();
        }
    }
}
