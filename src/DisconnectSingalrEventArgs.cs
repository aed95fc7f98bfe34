/*
 * Event data that SignalRConnectionBase raises through NeedReconnect, naming the server type and
 * URL whose connection failed. Both properties stay settable.
 */
using System;

namespace ObbeNia
{
    public class DisconnectSingalrEventArgs : EventArgs
    {
        public DisconnectSingalrEventArgs(SignalRServerType signalRServerType,string url)
        {
            SignalRServerType = signalRServerType;
            Url = url;
        }

        public SignalRServerType SignalRServerType { get; set; }
        public string Url { get; set; }
    }
}
