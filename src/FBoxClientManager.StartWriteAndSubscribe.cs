/*
 * Connects to a main SignalR hub and to box servers, writes monitor values to boxes over HTTP, and
 * turns box state and alarm changes into observables. Start gets a token, connects the main hub,
 * loads box groups, and then connects box SignalR. That box step uses either one URL built from
 * _csUrl or the URLs of each cached box entity. Every write method follows one path: find the box
 * entity, get the accessor for its API URL, call the server with the entity's session id, and turn
 * known status codes into exceptions. Each subscription attaches its own handlers to this
 * manager's events, pushes a fresh snapshot, takes another snapshot whenever SignalR reports
 * Connected, and detaches its handlers on dispose.
 */
using Microsoft.AspNet.SignalR.Client;
using Nito.AsyncEx;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using ObbeNia.Contract;
using ObbeNia.NetHttp;
using LogSource = Microsoft.Extensions.Logging.ILogger;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        /// <summary>
        /// Awaits GetToken and discards the result, so the only effect seen here is that an
        /// exception from GetToken reaches the caller before any connection is attempted.
        /// </summary>
        public async Task CheckToken()
        {
            await _tokenManager.GetToken();
        }
        public async Task Start()
        {
            // Set before the first await, so the flag is already true while the token and
            // connections below are being set up.
            IsCallRestart = true;
            await CheckToken().ConfigureAwait(false);
            await ProcessMainBoxSignalR().ConfigureAwait(false);  

            // Runs after the main hub is connected and before any box server is connected, so
            // group loading and the box step never overlap.
            await GetBoxGroups().ConfigureAwait(false);
            // need to traverse all box server sources and login And SignalR
            if (!string.IsNullOrEmpty(_csUrl))
            {
                // TrimEnd removes every trailing slash and one is added back, so "x", "x/" and
                // "x//" all give "x/push" and "x/api/" with exactly one separator.
                var baseUrl = _csUrl.TrimEnd('/') + "/";
                var boxSignalRUrl = baseUrl + "push";

                var boxApiUrl = baseUrl + "api/";

                await ProcessBoxSignalR(boxSignalRUrl, boxApiUrl).ConfigureAwait(false);
            }
            else
            {
                // Used only when _csUrl is null or empty. Entities are connected one after
                // another, so an exception from one stops the ones after it. A null or empty list
                // connects nothing.
                var list = _fBoxCacheManager.GetFBoxEntityList();
                if (list != null && list.Count > 0)
                {
                    foreach (var context in list)
                    {
                        await ProcessBoxSignalR(context.SignalRUrl, context.ApiUrl).ConfigureAwait(false);
                    }
                }
            }
        }
        /// <summary>
        /// Reconnects only the main hub; unlike Start, it neither checks the token nor reloads box
        /// groups.
        /// </summary>
        public async Task ConnectMainSignalR()
        {
            await ProcessMainBoxSignalR();
        }
        /// <summary>
        /// Needs a non-null _csUrl, because TrimEnd is called on it before anything else.
        /// </summary>
        public async Task ConnectBoxSignalR()
        {
            // Built as Start builds them, so the client that Start made is the one found here.
            var baseUrl = _csUrl.TrimEnd('/') + "/";
            var signalRUrl = baseUrl + "push";
            var apiUrl = baseUrl + "api/";

            // The lookup, teardown and removal happen inside one hold of _boxServerSignalRLock, so
            // no other holder of that lock can find a stopped client still listed.
            // ProcessBoxSignalR runs after the lock has been released.
            using (await _boxServerSignalRLock.LockAsync())
            {

                // If no client is stored under this URL, sc stays null, nothing is torn down, and
                // only the build step below runs.
                _signalrClientList.TryGetValue(signalRUrl, out var sc);
                if (sc != null)
                {
                    // Every handler is detached before Stop, so events raised while the client
                    // shuts down do not reach this manager, and the disposed client keeps no
                    // references to its methods.
                    sc.HeartbeatResponseEvent -= ClientHeartbeatResponseEvent;
                    sc.DMonUpdateValueEvent -= ClientDMonUpdateValueEvent;
                    sc.BoxConnectionStateChangeEvent -= ClientBoxConnectionStateChangeEvent;
                    sc.DMonDefAddEvent -= ClientDMonDefAddEvent;
                    sc.DMonDefUpdateEvent -= ClientDMonDefUpdateEvent;
                    sc.DMonDefRemoveEvent -= ClientDMonDefRemoveEvent;
                    sc.DMonGroupAddEvent -= ClientDMonGroupAddEvent;
                    sc.DMonGroupUpdateEvent -= ClientDMonGroupUpdateEvent;
                    sc.DMonGroupRemoveEvent -= ClientDMonGroupRemoveEvent;
                    sc.AlarmTriggerEvent -= ClientAlarmTriggerEvent;
                    sc.AlarmRecoverEvent -= ClientAlarmRecoverEvent;
                    sc.AlarmConfirmEvent -= Client_AlarmConfirmEvent;
                    sc.SignalRMessageEvent -= ClientSignalRMessageEvent;
                    sc.BoxConnectionStateItemEvent -= Client_BoxConnectionStateItemEvent;
                    sc.DebugMessageEvent -= Client_DebugMessageEvent;
                    sc.NeedReconnect -= Client_NeedReconnect;
                    sc.Stop();
                    sc.Dispose();
                    // Dropped from both maps so that ProcessBoxSignalR builds a new client.
                    _signalrClientList.Remove(signalRUrl);
                    _signalRClientEventList.Remove(signalRUrl);
                }

            }
            await ProcessBoxSignalR(signalRUrl, apiUrl);
        }
        /// <summary>
        /// The saved token is cleared first, so Start's token check runs without it.
        /// </summary>
        public async Task Restart()
        {
            _tokenManager.ClearSavedToken();
            await Start().ConfigureAwait(false);
        }

        /// <summary>
        /// Only the saved token is cleared; connections and cached clients are left as they are.
        /// </summary>
        public void Clean()
        {
            _tokenManager.ClearSavedToken();
        }

        #region Functions for device monitor, alarm

        /// <exception cref="BoxException">The specified box is offline</exception>
        /// <exception cref="BoxMonitorPointException"></exception>
        public async Task WriteValue(DataMonitorWriteValueArgs args)
        {
            // Status codes 425, 404 and 403 become typed exceptions. EnsureSuccessStatusCode
            // throws HttpRequestException for any other non-success code.
            if (args == null) throw new ArgumentNullException(nameof(args));
            var context = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // When no accessor comes back for the entity's API URL, the write stops here before
            // any request is sent.
            var accessor = GetBoxServerAccessor(context.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var response = await accessor.CallServer(
                _boxProcessHelper.WriteValue,
                args,
                context.CurrentSessionId
                ).ConfigureAwait(false);

            // 425 is compared by number through a cast rather than by a named HttpStatusCode
            // member.
            if (response.StatusCode == (HttpStatusCode)425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxMonitorPointException(args.BoxNo, args.DataMonitorUid, "Monitor definition point is not found.");
            }
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new BoxMonitorPointException(args.BoxNo, args.DataMonitorUid, "Box monitor point read only");
            }
            response.EnsureSuccessStatusCode();
        }

        /// <exception cref="BoxException">The specified box is offline</exception>
        /// <exception cref="BoxMonitorPointException"></exception>
        public async Task WriteValue(DataMonitorWriteValueArgsV2 args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var context = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(context.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var response = await accessor.CallServer(
                _boxProcessHelper.WriteValueV2,
                args,
                context.CurrentSessionId
                ).ConfigureAwait(false);

            // A 400 response carries an error code in its message. That code is parsed into
            // ErrorCode, and its description becomes the BoxException text.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            // A 429 response becomes a plain Exception with the access-frequency description, so
            // callers cannot tell it apart by type.
            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            response.EnsureSuccessStatusCode();
        }
        public async Task WriteValueWordByBit(DmonWriteValueByBitArgsV2 args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var context = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(context.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // BoxId is always overwritten with the entity's BoxUid, replacing any value the caller
            // set. Note that this call and the read below lack ConfigureAwait(false).
            args.BoxId = context.BoxUid;
            var response = await accessor.CallServerTyped(
                _boxProcessHelper.WriteValueByBit,
                args,
                context.CurrentSessionId
                );

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            response.EnsureSuccessStatusCode();
        }
        /// <summary>
        /// Runs the same checks as the V2 single write. Only after they pass is the body read as
        /// the result.
        /// </summary>
        public async Task<MultiWriteResult> MultiWriteValue(MultiWriteValueInput args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var context = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(context.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var response = await accessor.CallServer(
                _boxProcessHelper.MultiWriteValue,
                args,
                context.CurrentSessionId
                ).ConfigureAwait(false);


            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            response.EnsureSuccessStatusCode();

            // Deserializes the success body; a body that does not match MultiWriteResult fails
            // here, after the write has already been accepted.
            return await response.Content.ReadAsAsync<MultiWriteResult>();
        }

        #endregion

        #region Subscribe Events


        /// <summary>
        /// Each subscriber gets its own handlers and snapshots, because the observable is cold.
        /// Live batches are filtered by BoxNos but always pushed. For example, three changes with
        /// one matching box give an array of one, and three changes with no match give an empty
        /// array.
        /// </summary>
        public IObservable<IList<BoxStateChangedEvent>> SubscribeXPlatformEvents(BoxCollectionArgs boxes)
        {
            return Observable.Create<IList<BoxStateChangedEvent>>(observer =>
            {
                var boxStateHandler = new EventHandler<IList<BoxConnectionStateItem>>((sender, list) =>
                {
                    observer.OnNext(list.Where(x => boxes.BoxNos.Contains(x.BoxNo))
                        .Select(item => new BoxStateChangedEvent()
                        {
                            Timestamp = DateTime.UtcNow,
                            BoxId = item.BoxUid,
                            BoxNo = item.BoxNo,
                            State = item.NewState
                        }).ToArray()
                        );
                });
                // The handler is attached before the first snapshot is requested, so a change that
                // arrives during the fetch is still delivered. The snapshot and live batches can
                // arrive in either order.
                BoxConnectStateChanged += boxStateHandler;

                var signalRStateHandler = new EventHandler<SignalRMessageArgs>((o, args) =>
                {
                    if (args.NewState == ConnectionState.Connected)
                    {
                        // The snapshot is taken again after every reconnection, so state changes
                        // missed while disconnected are caught up. Task.Run keeps the fetch off
                        // the thread that raised the event.
                        Task.Run(RefreshBoxStates);
                    }
                });
                SignalRStateChanged += signalRStateHandler;
                Task.Run(RefreshBoxStates);
                return () =>
                {
                    BoxConnectStateChanged -= boxStateHandler;
                    SignalRStateChanged -= signalRStateHandler;
                };

                async Task RefreshBoxStates()
                {
                    IList<BoxStateAlarmDtoV2> boxStates;
                    try
                    {
                        // A failed fetch is reported through OnError. Under the Observable.Create
                        // contract, that ends the sequence for this observer and runs the disposal
                        // action that detaches the handlers.
                        boxStates = await GetBoxStateAlarmCount(boxes);
                    }
                    catch (Exception ex)
                    {
                        observer.OnError(ex);
                        return;
                    }
                    // Every item in a snapshot shares one timestamp, whereas live batches stamp
                    // each item as it is mapped.
                    var now = DateTime.UtcNow;
                    observer.OnNext(boxStates.Select(x => new BoxStateChangedEvent()
                    {
                        BoxId = x.BoxId,
                        BoxNo = x.BoxNo,
                        State = x.State,
                        Timestamp = now
                    }).ToArray()
                        );
                }
            });
        }
        /// <summary>
        /// Alarm Trigger , Alarm recover, SignalR status changed
        /// </summary>
        public IObservable<IList<BoxAlarmEvent>> SubscribeAlarmEvents(BoxCollectionArgs boxes)
        {
            // The three alarm events map to the Trigger, Recover and AlarmConfirmed states. Each
            // batch is filtered by BoxNos and pushed even when it is empty.
            return Observable.Create<IList<BoxAlarmEvent>>(observer =>
            {
                var alarmTriggeredHandler = new EventHandler<IList<AlarmTriggerDefinitionArgs>>((sender, list) =>
                {
                    observer.OnNext(list.Where(x => boxes.BoxNos.Contains(x.BoxNo)).Select(item => new BoxAlarmEvent()
                    {
                        Timestamp = DateTime.UtcNow,
                        BoxNo = item.BoxNo,
                        AlarmId = item.Uid,
                        AlarmName = item.Name,
                        State = AlarmState.Trigger
                    }).ToArray());
                });
                var alarmRecoveredHandler = new EventHandler<IList<AlarmRecoverDefinitonArgs>>((sender, list) =>
                {
                    observer.OnNext(list.Where(x => boxes.BoxNos.Contains(x.BoxNo)).Select(item => new BoxAlarmEvent()
                    {
                        Timestamp = DateTime.UtcNow,
                        BoxNo = item.BoxNo,
                        AlarmId = item.Uid,
                        AlarmName = item.Name,
                        State = AlarmState.Recover
                    }).ToArray());
                });

                var alarmConfirmedHandler = new EventHandler<IList<AlarmConfirmDefinitonArgs>>((sender, list) =>
                {
                    observer.OnNext(list.Where(x => boxes.BoxNos.Contains(x.BoxNo)).Select(item => new BoxAlarmEvent()
                    {
                        Timestamp = DateTime.UtcNow,
                        BoxNo = item.BoxNo,
                        AlarmId = item.Uid,
                        AlarmName = item.Name,
                        State = AlarmState.AlarmConfirmed
                    }).ToArray());
                });
                // All four handlers are attached before the first refresh starts, so alarm events
                // raised during that fetch are not lost.
                AlarmTriggered += alarmTriggeredHandler;
                AlarmRecoverd += alarmRecoveredHandler;
                AlarmConfirmed += alarmConfirmedHandler;

                var signalRStateHandler = new EventHandler<SignalRMessageArgs>((o, args) =>
                {
                    if (args.NewState == ConnectionState.Connected)
                    {
                        Task.Run(RefreshAlarms);
                    }
                });
                SignalRStateChanged += signalRStateHandler;
                // Starts the first snapshot without awaiting it, so the subscriber gets the
                // current triggered alarms soon after subscribing.
                Task.Run(RefreshAlarms);
                return () =>
                {

                    AlarmTriggered -= alarmTriggeredHandler;
                    AlarmRecoverd -= alarmRecoveredHandler;
                    AlarmConfirmed -= alarmConfirmedHandler;
                    SignalRStateChanged -= signalRStateHandler;
                };

                // Definitions for all boxes are fetched in parallel, and the loop starts only once
                // every fetch has finished.
                async Task RefreshAlarms()
                {
                    var boxAlarmDefinitions = await Task.WhenAll(boxes.BoxNos.Select(async x =>
                    {

                        var list = await GetAlarmMonitorDefintions(new BoxArgs { BoxNo = x });
                        return new { list, boxNo = x };
                    }));
                    // Only definitions in the Trigger state are pushed, as one array per box, and
                    // boxes with none are skipped. For example, with boxes A and B, where A has
                    // two definitions and one of them is triggered and B has none, exactly one
                    // array is pushed, holding A's single alarm.
                    foreach (var item in boxAlarmDefinitions)
                    {
                        var list = item.list;
                        if (list == null || list.Count == 0) continue;
                        //filter triggered alarm
                        var triggeredAlarms = list.Where(x => x.State == AlarmState.Trigger).Select(x => new BoxAlarmEvent()
                        {
                            Timestamp = DateTime.UtcNow,
                            BoxNo = item.boxNo,
                            AlarmId = x.AlarmDefinitionId,
                            AlarmName = x.AlarmDefinitionName,
                            State = AlarmState.Trigger
                        }).ToArray();
                        if (triggeredAlarms.Length > 0)
                        {
                            observer.OnNext(triggeredAlarms);
                        }
                    }
                }
            });
        }

        #endregion
    }
}
