/*
 * Declares a public class with no state and a constructor that does nothing.
 */
namespace ObbeNia
{
    public class FBoxMonitorCacheManager
    {
        public FBoxMonitorCacheManager()
        {

        }
    }
}
