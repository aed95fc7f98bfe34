/*
 * Carries a box session id and a list of alarm confirm entities as event data. Both properties can
 * still be set after construction.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia
{
    class AlarmConfirmValueSignalArgs:EventArgs
    {
        public AlarmConfirmValueSignalArgs(int boxSessionId, List<BoxAlarmConfirmEntity> alarmList)
        {
            BoxSessionId = boxSessionId;
            AlarmList = alarmList;
        }

        public int BoxSessionId { get; set; }
        public List<BoxAlarmConfirmEntity> AlarmList { get; set; }

    }
}
