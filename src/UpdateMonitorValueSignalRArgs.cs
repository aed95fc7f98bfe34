/*
 * Event data pairing a box session id with a list of box monitor entities, both fixed at
 * construction.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia
{
    class UpdateMonitorValueSignalRArgs : EventArgs
    {
        public UpdateMonitorValueSignalRArgs(int boxSessionId, List<BoxMonitorEntity> dMonList)
        {
            BoxSessionId = boxSessionId;
            DMonList = dMonList;
        }

        public int BoxSessionId { get; }
        public List<BoxMonitorEntity> DMonList { get; }
    }
}
