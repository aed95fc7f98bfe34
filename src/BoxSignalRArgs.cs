/*
 * Event data for box registered and unregistered notifications, holding the registration id and
 * the box uid in the order the hub sends them.
 */
using System;

namespace ObbeNia
{
    class BoxSignalRArgs: EventArgs
    {
        public BoxSignalRArgs(long boxRegId, long boxUid)
        {
            BoxRegId = boxRegId;
            BoxUid = boxUid;
        }

        public long BoxRegId { get; }
        public long BoxUid { get; }
    }
}
