/*
 * Event data naming one added or updated DMonGroup uid. Unlike the DMonDef args, the box uid here
 * is a string.
 */
using System;

namespace ObbeNia
{
    class DMonGroupAddOrUpdateSignalRArgs : EventArgs
    {
        public  DMonGroupAddOrUpdateSignalRArgs(long dMonGroupUid,string boxUid)
        {
            DMonGroupUid = dMonGroupUid;
            BoxUid = boxUid;
        }

        public long DMonGroupUid { get; }
        public string BoxUid { get; }
    }
}
