/*
 * Event data describing one box connection state transition: the box session id, the box uid, and
 * the previous and new BoxConnectionState values, all fixed when it is constructed.
 */
using System;
using ObbeNia.Contract;

namespace ObbeNia
{
    class BoxStateChangeSignalRArgs : EventArgs
    {
        public BoxStateChangeSignalRArgs(int boxSessionId, long boxUid, BoxConnectionState oldState, BoxConnectionState newState)
        {
            BoxSessionId = boxSessionId;
            BoxUid = boxUid;
            OldState = oldState;
            NewState = newState;
        }

        public int BoxSessionId { get; }
        public long BoxUid { get; }
        public BoxConnectionState OldState { get; }
        public BoxConnectionState NewState { get; }
    }
}
