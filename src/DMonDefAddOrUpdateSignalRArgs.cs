/*
 * Event data naming one added or updated DMonDef uid and the box uid it belongs to; both are
 * read-only.
 */
using System;

namespace ObbeNia
{
    public class DMonDefAddOrUpdateSignalRArgs : EventArgs
    {
        public DMonDefAddOrUpdateSignalRArgs(long dMonDefUid,long boxUid)
        {
            DMonDefUid = dMonDefUid;
            BoxUid = boxUid;
        }
        public long DMonDefUid { get; }
        public long BoxUid { get;}
    }
}
