/*
 * Event data pairing a box session id with a list of alarm recover entities. The constructor
 * stores the list reference as given, and both properties stay settable.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia
{
    class AlarmRecoverValueSignalArgs : EventArgs
    {
        public AlarmRecoverValueSignalArgs(int boxSessionId, List<BoxAlarmRecoverEntity> alarmList)
        {
            BoxSessionId = boxSessionId;
            AlarmList = alarmList;
        }

        public int BoxSessionId { get; set; }
        public List<BoxAlarmRecoverEntity> AlarmList { get; set; }

    }
}
