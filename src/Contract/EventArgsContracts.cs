/*
 * Payloads for notifications about boxes, alarms and data monitoring points. They cover alarm
 * trigger, recover and confirm records, box alarm and state-change events, and value-change and
 * write-result records. They also include EventArgs subclasses raised when boxes or points are
 * registered or removed, or when a connection state changes. The EventArgs subclasses take every
 * value through their constructor, while the other types are plain property bags.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia.Contract
{
    public class AlarmConfirmDefinitonArgs
    {
        public string BoxNo { get; set; }
        public long Uid { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
        public long BoxId { get; set; }
        public string Message { get; set; }
    }

    public class AlarmRecoverDefinitonArgs
    {
        public string BoxNo { get; set; }
        public long Uid { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
        public long BoxId { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
        public int AlarmMode { get; set; }
    }

    /// <summary>
    /// Trigger records add Status and ActRt to the fields shared with the recover form. Confirm
    /// records carry neither Timestamp nor AlarmMode.
    /// </summary>
    public class AlarmTriggerDefinitionArgs
    {
        public string BoxNo { get; set; }
        public long Uid { get; set; }
        public string Value { get; set; }
        public DMonStatus Status { get; set; }
        public string Name { get; set; }
        public long BoxId { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
        public int ActRt { get; set; }
        public int AlarmMode { get; set; }
    }

    /// <summary>
    /// Carries three time values: Timestamp, BoxTime and the DateTimeOffset Date. This type does
    /// not relate them, so a consumer must pick the one it needs.
    /// </summary>
    public class BoxAlarmEvent
    {
        public DateTime Timestamp { get; set; }
        public string BoxNo { get; set; }
        public long AlarmId { get; set; }
        public string AlarmName { get; set; }
        public AlarmState State { get; set; }
        public BoxAlarmActiveState ActiveState { get; set; }
        public bool AlarmAck { get; set; }
        public int AlarmMode { get; set; }
        public string AlarmValue { get; set; }
        public string AlarmText { get; set; }
        public DateTime BoxTime { get; set; }
        public DateTimeOffset Date { get; set; }
    }

    public class BoxConnectionStateChangedEventArgs : EventArgs
    {
        public BoxConnectionStateChangedEventArgs(string boxNo, BoxConnectionState oldState, BoxConnectionState newState)
        {
            BoxNo = boxNo;
            OldState = oldState;
            NewState = newState;
        }

        public string BoxNo { get; set; }
        public BoxConnectionState OldState { get; set; }
        public BoxConnectionState NewState { get; set; }
    }

    public class BoxRegisterArgs : EventArgs
    {
        public BoxRegisterArgs(string boxNo, long boxUid)
        {
            BoxNo = boxNo;
            BoxUid = boxUid;
        }

        public string BoxNo { get; set; }
        public long BoxUid { get; set; }
    }

    /// <summary>
    /// State and ConnectState are both BoxConnectionState, but this type keeps them as separate
    /// fields and does not keep them equal.
    /// </summary>
    public class BoxStateChangedEvent
    {
        public DateTime Timestamp { get; set; }
        public long BoxId { get; set; }
        public string BoxNo { get; set; }
        public BoxConnectionState State { get; set; }
        public BoxConnectionState ConnectState { get; set; }
        public DateTimeOffset Date { get; set; }
    }

    public class BoxUnRegisterArgs : EventArgs
    {
        public BoxUnRegisterArgs(string boxNo, long boxUid)
        {
            BoxNo = boxNo;
            BoxUid = boxUid;
        }

        public string BoxNo { get; set; }
        public long BoxUid { get; set; }
    }

    /// <summary>
    /// Stores the given collection reference as is, so later changes to that collection show
    /// through DmonDefUids.
    /// </summary>
    public class DMonDefUnregisterArgs : EventArgs
    {
        public DMonDefUnregisterArgs(string boxNo, ICollection<long> dmonDefUids)
        {
            BoxNo = boxNo;
            DmonDefUids = dmonDefUids;
        }

        public string BoxNo { get; set; }
        public ICollection<long> DmonDefUids { get; set; }
    }

    public class DMonRegisterArgs : EventArgs
    {
        public DMonRegisterArgs(string boxNo, long dmonDefUid)
        {
            BoxNo = boxNo;
            DmonDefUid = dmonDefUid;
        }

        public string BoxNo { get; set; }
        public long DmonDefUid { get; set; }
    }

    /// <summary>
    /// Value is typed object, so a receiver must check its runtime type before use.
    /// </summary>
    public class DataMonitorValueChangedArgs
    {
        public long Uid { get; set; }
        public object Value { get; set; }
        public string Name { get; set; }
        public string GroupName { get; set; }
        public DateTime Timestamp { get; set; }
        public string BoxNo { get; set; }
        public long BoxId { get; set; }
        public DMonStatus Status { get; set; }
    }

    /// <summary>
    /// LastWriteTime is a long while Time is a DateTime, and this type does not define how the two
    /// relate.
    /// </summary>
    public class MultiWriteDmonValueResultDto
    {
        public int RequestId { get; set; }
        public long DmonId { get; set; }
        public string Value { get; set; }
        public int Result { get; set; }
        public long LastWriteTime { get; set; }
        public DateTime Time { get; set; }
    }
}
