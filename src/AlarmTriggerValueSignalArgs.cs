/*
 * Event data with a box session id and a list of alarm trigger entities, both fixed at
 * construction because the properties are get-only.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia
{
    class AlarmTriggerValueSignalArgs:EventArgs
    {
        public AlarmTriggerValueSignalArgs(int boxSessionId, List<BoxAlarmTriggerEntity> alarmList)
        {
            BoxSessionId = boxSessionId;
            AlarmList = alarmList;
        }

        public int BoxSessionId { get; }
        public List<BoxAlarmTriggerEntity> AlarmList { get; }
    }
}
