using System;

namespace ObbeNia
{
    /// <summary>
    /// 表示传输SignalR数据的方式。
    /// </summary>
    [Flags]
    public enum SignalRTransportType
    {
        AutoNegotiate = 0,
        Auto = AutoNegotiate,
        //
        // 摘要:
        //     通过长轮询传输SignalR数据。
        LongPolling = 1,
        //
        // 摘要:
        //     通过服务器发送的事件（Server_Sent Event）传输SignalR数据。
        ServerSentEvents = 2
    }
}
