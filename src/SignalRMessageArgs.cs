/*
 * Event data that SignalRConnectionBase raises on every connection state change. It carries the
 * hub URL, the connection id at that moment, and the old and new states.
 */
using Microsoft.AspNet.SignalR.Client;
using System;

namespace ObbeNia
{
    public class SignalRMessageArgs : EventArgs
    {
        public SignalRMessageArgs(string signalRUrl, string signalRId, ConnectionState oldState, ConnectionState newState)
        {
            SignalRUrl = signalRUrl;
            SignalRId = signalRId;
            OldState = oldState;
            NewState = newState;
        }

        public string SignalRUrl { get; }
        public string SignalRId { get; }
        public ConnectionState OldState { get; }
        public ConnectionState NewState { get; }
    }
}
