/*
 * Event data listing the DMonDef uids removed from one box. The collection is stored as passed, so
 * an empty or null collection reaches handlers unchanged.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia
{
    class DMonDefRemoveSignalRArgs : EventArgs
    {
        public DMonDefRemoveSignalRArgs(ICollection<long> removeDMonDefUids,long boxUid)
        {
            BoxUid = boxUid;
            RemoveDMonDefUids = removeDMonDefUids;
        }
        public long BoxUid { get; }
        public ICollection<long> RemoveDMonDefUids { get; }
    }
}
