namespace ObbeNia
{
    /// <summary>
    /// 表示连接的服务器类型。
    /// </summary>
    public enum SignalRServerType
    {
        //
        // 摘要:
        //     连接到服务构造函数传入的服务器。
        MainServer,
        //
        // 摘要:
        //     Box服务器。
        BoxServer
    }
}
