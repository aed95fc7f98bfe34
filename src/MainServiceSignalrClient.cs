/*
 * Connects to the main SignalR server's clientHub and turns its push messages into .NET events.
 * The base class builds the connection and calls SubscribeHubEvents, which maps each hub method
 * name to a private handler. Box and box group handlers raise their events on the thread pool with
 * a null sender. The heartbeat response is raised inline with this client as sender and answers
 * SendHeartbeat.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Extensions.Logging;
using ObbeNia.SignalREventArgs;

namespace ObbeNia
{
    class MainServiceSignalrClient : SignalRConnectionBase
    {
        private readonly ILogger<MainServiceSignalrClient> _logger;
        private IHubProxy _hubProxy;

        /// <summary>
        /// No client id is passed to the base, so the connection URL carries no cid query string.
        /// </summary>
        public MainServiceSignalrClient(TokenManager tokenManager, string mainSignalRUrl,
            ILoggerFactory loggerFactory, SignalRTransportType signalRTransports, bool autoReconnect)
            : base(mainSignalRUrl, tokenManager, null, loggerFactory, signalRTransports, autoReconnect, SignalRServerType.MainServer)
        {
            _logger = loggerFactory.CreateLogger<MainServiceSignalrClient>();
        }

        /// <summary>
        /// The base class calls this from Initialize before the connection starts, so _hubProxy is
        /// null until then. SendHeartbeat will fail if it is called earlier.
        /// </summary>
        protected override void SubscribeHubEvents(HubConnection conn)
        {
            var hubProxy = conn.CreateHubProxy("clientHub");
            _hubProxy = hubProxy;
            // The generic arguments give the types that each message's arguments are deserialized
            // into, in order.
            hubProxy.On("hbr", OnHeartbeatResponse);
            hubProxy.On<long, long>("boxregistered",BoxRegisterMethod);
            hubProxy.On<long, long>("boxUnregistered",BoxUnRegisterMethod);
            hubProxy.On<long>("boxGroupRemoved", BoxGroupRemoveMethod);
            hubProxy.On<long>("boxGroupAdded", BoxGroupAddedMethod);
            hubProxy.On<long>("boxGroupUpdated", BoxGroupUpdatedMethod);
            hubProxy.On<BoxLocationArgs>("boxlocationNotify",BoxLocationMethod);
        }
 
        public Task SendHeartbeat()
        {
            // Returns the invocation task so callers can await the outcome of the heartbeat call.
            return _hubProxy.Invoke("hb");
        }
        private void OnHeartbeatResponse()
        {
            // Raised synchronously on the callback thread, unlike the box events below.
            HeartbeatResponseEvent?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler HeartbeatResponseEvent;
        public event EventHandler<BoxSignalRArgs> BoxRegisterEvent;
        public event EventHandler<BoxSignalRArgs> BoxUnRegisterEvent;
        public event EventHandler<BoxGroupSignalRArgs> BoxGroupRemovedEvent;
        public event EventHandler<BoxGroupSignalRArgs> BoxGroupAddEvent;
        public event EventHandler<BoxGroupSignalRArgs> BoxGroupUpdateEvent;
        public event EventHandler<BoxLocationArgs> BoxLocationEvent;
        
       private void BoxGroupUpdatedMethod(long boxGroupId)
        {
            // Each handler hands its event to Task.Factory.StartNew, so the hub callback returns
            // at once and subscribers run on the thread pool. Two events raised close together may
            // therefore run in either order, and an exception from a subscriber stays in the
            // discarded task.
            Task.Factory.StartNew(() =>
            {
                BoxGroupUpdateEvent?.Invoke(null, new BoxGroupSignalRArgs(boxGroupId));
            });
        }

        private void BoxGroupAddedMethod(long boxGroupId)
        {
            Task.Factory.StartNew(() =>
            {
                BoxGroupAddEvent?.Invoke(null, new BoxGroupSignalRArgs(boxGroupId));
            });
        }

        private void BoxGroupRemoveMethod(long boxGroupId)
        {
            Task.Factory.StartNew(() =>
            {
                BoxGroupRemovedEvent?.Invoke(null, new BoxGroupSignalRArgs(boxGroupId));
            });
        }

        private void BoxUnRegisterMethod(long boxRegId, long boxUid)
        {

            Task.Factory.StartNew(() =>
            {
                BoxUnRegisterEvent?.Invoke(null, new BoxSignalRArgs(boxRegId, boxUid));
            });
        }

        private void BoxRegisterMethod(long boxRegId, long boxUid)
        {
            Task.Factory.StartNew(() =>
            {
                BoxRegisterEvent?.Invoke(null, new BoxSignalRArgs(boxRegId, boxUid));
            });
        }
        private void BoxLocationMethod(BoxLocationArgs locationArgs)
        {
            Task.Factory.StartNew(() =>
            {
                BoxLocationEvent?.Invoke(null, locationArgs);
            });
        }

    }
}
