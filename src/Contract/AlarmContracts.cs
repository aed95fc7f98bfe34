/*
 * Plain data shapes for alarm management: requests that add, update, remove and query alarm
 * definitions, box alarm groups and alarm contacts, plus records for alarm events and monitoring
 * state. None of the types holds logic. Each is a bag of auto-properties that a caller fills in
 * and that is serialized or read back. Any property left unset keeps its type's default: null for
 * strings and lists, 0 for numbers, and DateTime.MinValue for times. Most requests carry BoxNo to
 * pick the target box, and the V2 shapes batch several definitions or ids into one list.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia.Contract
{
    public class AddAlarmContactArgs
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Batch form of alarm creation: one BoxNo plus a list of definitions, each carrying a name and
    /// a tag mapping instead of the register-level fields used by AddAlarmDefinitonArgs.
    /// </summary>
    public class AddAlarmDefArgsV2
    {
        public string BoxNo { get; set; }
        public IList<AlarmDefintitionDtoV2> AddAlarms { get; set; }
    }

    /// <summary>
    /// Register-level alarm definition. The device, register and address fields locate the watched
    /// value, and the two condition and operand pairs are joined by ConditionCombineMethod. The
    /// conditions and the combine method are plain ints, so this type enforces no range on them.
    /// </summary>
    public class AddAlarmDefinitonArgs
    {
        public long AlarmGroupUid { get; set; }
        public long BoxId { get; set; }
        public int StationNo { get; set; }
        public long DeviceId { get; set; }
        /// <summary>
        /// The default value 0 of DataType is Bit, not Undefined, so an unset field reads as Bit.
        /// </summary>
        public DataType DataType { get; set; }
        public long RegId { get; set; }
        public int RegWidth { get; set; }
        public int Condition1 { get; set; }
        public int Condition2 { get; set; }
        public double Operand1 { get; set; }
        public double Operand2 { get; set; }
        public int ConditionCombineMethod { get; set; }
        public string AlarmMessage { get; set; }
        public string Memo { get; set; }
        public string MainAddress { get; set; }
        public int SubAddress { get; set; }
        public int SubIndex { get; set; }
        public long ServiceId { get; set; }
        public int PortNo { get; set; }
        public string BoxNo { get; set; }
    }

    public class AddBoxAlarmGroupArgs
    {
        public string BoxNo { get; set; }
        public long BoxId { get; set; }
        public string Name { get; set; }
    }

    public class AlarmConfirmArgs
    {
        public long AlarmUid { get; set; }
        public string BoxNo { get; set; }
    }

    public class AlarmContactDto
    {
        public long Uid { get; set; }
        public string Name { get; set; }
    }

    public class AlarmDefintitionDtoV2
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public DeviceTagMapper DeviceTagMapper { get; set; }
        public string TagName { get; set; }
    }

    public class AlarmEvent
    {
        public long Uid { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// Event query filtered by name and code. An unset BeginTime or EndTime stays at
    /// DateTime.MinValue and an unset Limit stays 0. This type does not check that BeginTime comes
    /// before EndTime.
    /// </summary>
    public class AlarmEventQuery
    {
        public string BoxNo { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Limit { get; set; }
    }

    /// <summary>
    /// Uses the same time window and limit as AlarmEventQuery but filters by a list of definition
    /// ids instead of name and code.
    /// </summary>
    public class AlarmEventQuery2
    {
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Limit { get; set; }
    }

    /// <summary>
    /// An unset State reads as Trigger, because Trigger is 0.
    /// </summary>
    public class AlarmMonitorDefinition
    {
        public AlarmState State { get; set; }
        public long AlarmDefinitionId { get; set; }
        public string AlarmDefinitionName { get; set; }
    }

    public class BoxAlarmGroupDto
    {
        public long Uid { get; set; }
        public string Name { get; set; }
    }

    public class GetAlarmDefinitionArgs
    {
        public string BoxNo { get; set; }
        public long Uid { get; set; }
    }

    public class GetAlarmTargetArgs
    {
        public long Uid { get; set; }
    }

    public class GetSomeAlarmArgsV2
    {
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
    }

    public class RemoveAlarmContactArgs
    {
        public long Uid { get; set; }
    }

    public class RemoveAlarmDefArgsV2
    {
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
    }

    public class RemoveAlarmDefinitionArgs
    {
        public long AlarmDefUid { get; set; }
        public string BoxNo { get; set; }
    }

    public class RemoveAlarmGroupArgs
    {
        public long Uid { get; set; }
    }

    public class RemoveBoxAlarmGroupArgs
    {
        public string BoxNo { get; set; }
        public long BoxId { get; set; }
        public long Uid { get; set; }
    }

    public class UpdateAlarmContactArgs
    {
        public long Uid { get; set; }
        public string Name { get; set; }
    }

    public class UpdateAlarmDefArgsV2
    {
        public string BoxNo { get; set; }
        public IList<AlarmDefintitionDtoV2> UpdateAlarms { get; set; }
    }

    /// <summary>
    /// Mirrors AddAlarmDefinitonArgs field for field and adds AlarmDefUid to pick the definition
    /// being replaced.
    /// </summary>
    public class UpdateAlarmDefinitonArgs
    {
        public long AlarmDefUid { get; set; }
        public long BoxId { get; set; }
        public long AlarmGroupUid { get; set; }
        public int StationNo { get; set; }
        public long DeviceId { get; set; }
        public DataType DataType { get; set; }
        public long RegId { get; set; }
        public int RegWidth { get; set; }
        public int Condition1 { get; set; }
        public int Condition2 { get; set; }
        public double Operand1 { get; set; }
        public double Operand2 { get; set; }
        public int ConditionCombineMethod { get; set; }
        public string AlarmMessage { get; set; }
        public string Memo { get; set; }
        public string MainAddress { get; set; }
        public int SubAddress { get; set; }
        public int SubIndex { get; set; }
        public long ServiceId { get; set; }
        public int PortNo { get; set; }
        public string BoxNo { get; set; }
    }

    public class UpdateBoxAlarmGroupArgs
    {
        public string BoxNo { get; set; }
        public long BoxId { get; set; }
        public long Uid { get; set; }
        public string Name { get; set; }
    }

    public class BoxAlarmMonitoringInfo
    {
        public AlarmState AlarmState { get; set; }
        public long Uid { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Explicit values fix the numeric code of each state, so a state sent as a number keeps its
    /// meaning if members are reordered.
    /// </summary>
    public enum AlarmState
    {
        Trigger = 0,
        Recover = 1,
        AlarmConfirmed = 2
    }

    /// <summary>
    /// Tracks only whether a box alarm is still active or has returned to normal. Confirmation is
    /// recorded in AlarmState instead.
    /// </summary>
    public enum BoxAlarmActiveState
    {
        Active = 0,
        ReturnToNormal = 1
    }
}
