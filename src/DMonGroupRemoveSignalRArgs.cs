/*
 * Event data listing removed DMonGroup uids, with no box uid. The collection reference is stored
 * as given.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia
{
    class DMonGroupRemoveSignalRArgs:EventArgs
    {
        public DMonGroupRemoveSignalRArgs(ICollection<long> removeDMonGroupUids)
        {
            RemoveDMonGroupUids = removeDMonGroupUids;
        }

        public ICollection<long> RemoveDMonGroupUids { get; }
    }
}
