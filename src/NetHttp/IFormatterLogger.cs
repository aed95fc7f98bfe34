namespace ObbeNia.NetHttp
{
    using System;

    /// <summary>
    /// 用于记录序列化和反序列化异常的接口。 对于此版本，异常会记录为错误，序列化代码继续以静默方式选取默认值。
    /// </summary>
    public interface IFormatterLogger
    {
        /// <summary>记录指定的错误。</summary>
        /// <param name="errorPath">错误的路径。</param>
        /// <param name="errorMessage">错误消息。</param>
        void LogError(string errorPath, string errorMessage);

        /// <summary>根据指定的异常记录错误。</summary>
        /// <param name="errorPath">错误的路径。</param>
        /// <param name="exception">异常。</param>
        void LogError(string errorPath, Exception exception);
    }
}
