/*
 * An ILoggerFactory that discards everything: every logger is the shared NullLogger, added
 * providers are ignored and Dispose does nothing.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ObbeNia
{
    public class NullLoggerFactory : ILoggerFactory
    {
        public void Dispose()
        {
        }

        public ILogger CreateLogger(string categoryName)
        {
            return NullLogger.Instance;
        }

        public void AddProvider(ILoggerProvider provider)
        {
        }                
    }
}
