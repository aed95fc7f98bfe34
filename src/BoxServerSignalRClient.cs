/*
 * Keeps the SignalR link to the box server's clientHub and turns its push messages into .NET
 * events. The base class owns the connection and calls SubscribeHubEvents. That method creates the
 * hub proxy, stores it for SendHeartbeat and binds each hub method name to a private handler.
 * Handlers convert the wire shapes, turning JavaScript millisecond timestamps into UTC DateTime
 * values, then raise the matching event. The heartbeat, box connection state, alarm and monitor
 * value handlers raise their events on the calling thread. The others queue their events with
 * Task.Factory.StartNew, so subscribers run on the thread pool.
 */
using ObbeNia.Contract;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObbeNia
{
    /// <summary>
    /// 盒子服务端signalr连接管理类
    /// </summary>
    internal class BoxServerSignalRClient : SignalRConnectionBase
    {
        /// <summary>
        /// This stays null until SubscribeHubEvents runs, so calling SendHeartbeat before then
        /// throws NullReferenceException.
        /// </summary>
        private IHubProxy _hubProxy;

        /// <summary>
        /// JavaScript纪元(1970-01-01)偏移
        /// </summary>
        internal static readonly long InitialJavaScriptDateTicks = 621355968000000000;
        private readonly ILogger<BoxServerSignalRClient> _logger;

        /// <summary>
        /// 构造
        /// </summary>
        public BoxServerSignalRClient(string url, TokenManager tokenManager, string clientId, ILoggerFactory loggerFactory, SignalRTransportType signalRTransports, bool autoReconnect) : base(url, tokenManager, clientId, loggerFactory, signalRTransports, autoReconnect,SignalRServerType.BoxServer)
        {
            _logger = loggerFactory.CreateLogger<BoxServerSignalRClient>();
        }

        public event EventHandler HeartbeatResponseEvent;

        public event EventHandler<UpdateMonitorValueSignalRArgs> DMonUpdateValueEvent;

        public event EventHandler<AlarmTriggerValueSignalArgs> AlarmTriggerEvent;

        public event EventHandler<AlarmConfirmValueSignalArgs> AlarmConfirmEvent;

        public event EventHandler<AlarmRecoverValueSignalArgs> AlarmRecoverEvent;

        public event EventHandler<BoxStateChangeSignalRArgs> BoxConnectionStateChangeEvent;

        public event EventHandler<string> ServerInitializeEvent;

        public event EventHandler<DMonDefAddOrUpdateSignalRArgs> DMonDefAddEvent;

        public event EventHandler<DMonDefAddOrUpdateSignalRArgs> DMonDefUpdateEvent;

        public event EventHandler<DMonDefRemoveSignalRArgs> DMonDefRemoveEvent;

        public event EventHandler<DMonGroupAddOrUpdateSignalRArgs> DMonGroupAddEvent;

        public event EventHandler<DMonGroupRemoveSignalRArgs> DMonGroupRemoveEvent;

        public event EventHandler<DMonGroupAddOrUpdateSignalRArgs> DMonGroupUpdateEvent;

        /// <summary>
        /// 盒子连接状态事件
        /// </summary>
        public event EventHandler<IList<BoxConnectionStateItem>> BoxConnectionStateItemEvent;

        /// <summary>
        /// 写值状态变化
        /// </summary>
        public event EventHandler<IList<MultiWriteDmonValueResultDto>> MultiWriteValueEvent;

        /// <summary>
        /// debug日志事件
        /// </summary>
        public event EventHandler<string> DebugMessageEvent;

        protected override void SubscribeHubEvents(HubConnection hubConnection)
        {
            var hubProxy = hubConnection.CreateHubProxy("clientHub");
            _hubProxy = hubProxy;

            // The type arguments of each On call give the order and types in which the server's
            // arguments are read into the handler's parameters.
            hubProxy.On("hbr", OnHeartbeatResponse);

            hubProxy.On<int,IList<BoxMonitorSignalREntity>,long>("dMonUpdateValue", UpdateMonitorValueMethod);

            hubProxy.On<int, IList<BoxAlarmSignalRTrigger>,long>("alarmTriggered", AlarmTriggerMethod);

            hubProxy.On<int, IList<BoxAlarmSignalRRecover>,long>("alarmRecovered", AlarmRecoverMethod);

            hubProxy.On<int, IList<BoxAlarmSingalRConfirm>, long>("alarmConfirmed", AlarmConfirmMethod);

            // There are two separate state messages: this one carries one session with its states
            // as integers, and the one below carries a ready-made list of BoxConnectionStateItem.
            hubProxy.On<int,long,int,int>("boxConnectionStateChanged", BoxConnectionStateChange);

            hubProxy.On<IList<BoxConnectionStateItem>>("boxConnStateChanged",
                BoxConnStateChangeMethod);

            hubProxy.On<long,long>("dMonDefAdded",DMonDefAddMethod);
            hubProxy.On<long,long>("dMonDefUpdated",DMonDefUpdatedMethod);
            hubProxy.On<ICollection<long>, long>("dMonDefsRemoved", DMonDefsRemovedMethod);

            hubProxy.On<long,string>("dMonGroupAdded",DMonGroupAddMethod);
            hubProxy.On<long,string>("dMonGroupUpdated",DmonGroupUpdateMethod);
            hubProxy.On<long, string>("dMonGroupRemoved", DMonGroupRemovedMethod);

            hubProxy.On<IList<MultiWriteDmonValueResultDto>>("batchWriteStateChanged",MultiWriteValueMethod);

            hubProxy.On<string>("debugMessage", DebugMessage);
            // Its handler raises ServerInitializeEvent with this connection's Url as the data.
            hubProxy.On("initialize", ServerInitialize);
        }

        /// <summary>
        /// 发送心跳
        /// </summary>
        /// <returns></returns>
        public Task SendHeartbeat()
        {
            // This only invokes hb on the server; the server's hbr call is bound separately to
            // OnHeartbeatResponse, so the returned task does not wait for it.
            return _hubProxy.Invoke("hb");
        }

        private void OnHeartbeatResponse()
        {
            // This event is raised synchronously with this instance as sender, while the other
            // events pass null.
            HeartbeatResponseEvent?.Invoke(this,EventArgs.Empty);
        }

        private void BoxConnStateChangeMethod(IList<BoxConnectionStateItem> list)
        {
            // StartNew runs the event on the thread pool, so an exception thrown by a subscriber
            // stays inside that task instead of reaching this handler's caller.
            Task.Factory.StartNew(() => BoxConnectionStateItemEvent?.Invoke(null, list));
        }

        private void DebugMessage(string message)
        {
            Task.Factory.StartNew(() => DebugMessageEvent?.Invoke(null, message));
        }

        private void ServerInitialize()
        {
            Task.Factory.StartNew(() => ServerInitializeEvent?.Invoke(null, Url));
        }

        private void DMonGroupRemovedMethod(long uid, string boxUid)
        {
            // The single uid is wrapped in a one-element list to fit the remove event arguments.
            Task.Factory.StartNew(() => DMonGroupRemoveEvent?.Invoke(null, new DMonGroupRemoveSignalRArgs(
                new List<long>
                {
                        uid
                })));
        }

        private void DmonGroupUpdateMethod(long uid, string boxUid)
        {
            Task.Factory.StartNew(() => DMonGroupUpdateEvent?.Invoke(null, new DMonGroupAddOrUpdateSignalRArgs(uid, boxUid)));
        }

        private void DMonGroupAddMethod(long uid, string boxUid)
        {
            Task.Factory.StartNew(() => DMonGroupAddEvent?.Invoke(null, new DMonGroupAddOrUpdateSignalRArgs(uid, boxUid)));
        }

        private void DMonDefsRemovedMethod(ICollection<long> uids, long boxUid)
        {
            Task.Factory.StartNew(() => DMonDefRemoveEvent?.Invoke(null, new DMonDefRemoveSignalRArgs(uids, boxUid)));
        }

        private void DMonDefUpdatedMethod(long uid, long boxUid)
        {
            Task.Factory.StartNew(() => DMonDefUpdateEvent?.Invoke(null, new DMonDefAddOrUpdateSignalRArgs(uid, boxUid)));
        }

        private void DMonDefAddMethod(long uid, long boxUid)
        {
            Task.Factory.StartNew(() => DMonDefAddEvent?.Invoke(null, new DMonDefAddOrUpdateSignalRArgs(uid, boxUid)));
        }

        private void BoxConnectionStateChange(int boxSessionId,long boxUid, int oldState, int newState)
        {
            // The integer states are cast to BoxConnectionState as they arrive; a number that
            // matches no enum member passes through as that numeric value.
            BoxConnectionStateChangeEvent?.Invoke(null, new BoxStateChangeSignalRArgs(boxSessionId,boxUid, (BoxConnectionState)oldState, (BoxConnectionState)newState));
        }

        private void AlarmConfirmMethod(int boxSessionId, IList<BoxAlarmSingalRConfirm> alarms, long boxId)
        {
            // Returning early when nobody subscribes skips building the entity list; the trigger
            // and recover handlers do the same.
            if (AlarmConfirmEvent == null)
            {
                return;
            }

            var entityList = new List<BoxAlarmConfirmEntity>();
            // Every entry gets the same boxId from the message, and a confirm entity carries no
            // timestamp.
            foreach (var alarm in alarms)
            {
                var entity = new BoxAlarmConfirmEntity
                {
                    AlarmDefUid = alarm.Id,
                    Value = alarm.Value,
                    BoxId = boxId,
                    Name = alarm.Name,
                    Message = alarm.Msg
                };
                entityList.Add(entity);
            }

            AlarmConfirmEvent.Invoke(null, new AlarmConfirmValueSignalArgs(boxSessionId, entityList));
        }

        private void AlarmTriggerMethod(int boxSessionId, IList<BoxAlarmSignalRTrigger> alarms, long boxId)
        {
            if (AlarmTriggerEvent == null)
            {
                return;
            }

            var entityList = new List<BoxAlarmTriggerEntity>();
            foreach (var alarm in alarms)
            {
                var entity = new BoxAlarmTriggerEntity
                {
                    Timestamp = ConvertJavaScriptTicksToDateTime(alarm.Timestamp),
                    AlarmDefUid = alarm.Id,
                    Value = alarm.Value,
                    BoxId = boxId,
                    Name = alarm.Name,
                    Status = alarm.Status,
                    Message = alarm.Msg
                };
                entityList.Add(entity);
            }

            // The event is raised on the thread that called this handler, so a slow subscriber
            // holds that thread.
            AlarmTriggerEvent.Invoke(null, new AlarmTriggerValueSignalArgs(boxSessionId, entityList));
        }
          
        private void AlarmRecoverMethod(int boxSessionId, IList<BoxAlarmSignalRRecover> alarms, long boxId)
        {
            if (AlarmRecoverEvent == null)
            {
                return;
            }

            var entityList = new List<BoxAlarmRecoverEntity>();
            foreach (var alarm in alarms)
            {
                // The recover entity is built like the trigger entity, without Status.
                var entity = new BoxAlarmRecoverEntity
                {
                    Timestamp = ConvertJavaScriptTicksToDateTime(alarm.Timestamp),
                    AlarmDefUid = alarm.Id,
                    Value = alarm.Value,
                    BoxId = boxId,
                    Name = alarm.Name,
                    Message = alarm.Msg
                };
                entityList.Add(entity);
            }

            AlarmRecoverEvent.Invoke(null, new AlarmRecoverValueSignalArgs(boxSessionId, entityList));
        }

        private void MultiWriteValueMethod(IList<MultiWriteDmonValueResultDto> items)
        {
            foreach (var multiWriteDmonValueResultDto in items)
            {
                // Time is filled in on the received objects themselves before dispatch, so
                // subscribers see both LastWriteTime and the converted Time.
                multiWriteDmonValueResultDto.Time = ConvertJavaScriptTicksToDateTime(multiWriteDmonValueResultDto.LastWriteTime);
            }
            Task.Factory.StartNew(() => MultiWriteValueEvent?.Invoke(null, items));
        }

        internal static DateTime ConvertJavaScriptTicksToDateTime(long javaScriptTicks)
        {
            // Milliseconds are scaled to 100-nanosecond ticks and shifted by the epoch offset. For
            // example, 1500 gives 1500 × 10000 plus the offset, which is 1970-01-01 00:00:01.5
            // UTC. Results outside DateTime's range make the constructor throw
            // ArgumentOutOfRangeException.
            return new DateTime(javaScriptTicks * TimeSpan.TicksPerMillisecond + InitialJavaScriptDateTicks, DateTimeKind.Utc);
        }

        private void UpdateMonitorValueMethod(int boxSessionId, IList<BoxMonitorSignalREntity> monitorValues, long boxUid)
        {
            if (DMonUpdateValueEvent == null)
            {
                return;
            }

            // The whole list is converted before invoking; a null monitorValues would throw here.
            var entityList = monitorValues.Select(monitorValue => new BoxMonitorEntity
            {
                BoxUid = boxUid,
                DMonUid = monitorValue.Id,
                Value = monitorValue.Value,
                Name = monitorValue.Name,
                Status = monitorValue.Status,
                GroupName = monitorValue.gname,
                Timestamp = ConvertJavaScriptTicksToDateTime(monitorValue.Timestamp),
            }).ToList();
            // The list is complete before any subscriber sees it, and the sender is null.
            DMonUpdateValueEvent.Invoke(null, new UpdateMonitorValueSignalRArgs(boxSessionId, entityList));
        }
    }
}
