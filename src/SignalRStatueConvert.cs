/*
 * Maps a SignalR ConnectionState to a fixed Chinese display label for each of the four named
 * states.
 */
using Microsoft.AspNet.SignalR.Client;

namespace ObbeNia
{
    public class SignalRStatueConvert
    {
        public static string Convert(ConnectionState connectionState)
        {
            switch (connectionState)
            {
                case ConnectionState.Connected:
                    return "已连接";
                case ConnectionState.Connecting:
                    return "正在连接";
                case ConnectionState.Disconnected:
                    return "断开连接";
                case ConnectionState.Reconnecting:
                    return "正在重连";
                default:
                    // Any value outside the four named states falls through to a fallback label
                    // instead of throwing.
                    return "未知";
            }
        }
    }
}
