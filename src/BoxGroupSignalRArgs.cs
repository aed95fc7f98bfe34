/*
 * Event data holding one box group id, which MainServiceSignalrClient raises for group added,
 * updated and removed notifications.
 */
using System;

namespace ObbeNia
{
    class BoxGroupSignalRArgs : EventArgs
    {
        public BoxGroupSignalRArgs(long boxGroupId)
        {
            BoxGroupId = boxGroupId;
        }
        public long BoxGroupId { get; }
    }
}
