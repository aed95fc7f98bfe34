/*
 * Declares the shapes for writing values to monitor points: single writes by uid or name, writes
 * of one bit, multi-point writes keyed by point id, and batch-control groups, along with their
 * per-point results. Like the other contract files it holds only settable properties, so nothing
 * here checks values or ids.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia.Contract
{
    public class BatchControlGroupResult
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class BatchControlWriteRequest
    {
        public long GroupId { get; set; }
    }

    public class BatchControlWriteSingleItemRequest
    {
        public long Uid { get; set; }
    }

    public class BatchWriteValueRecordRequest
    {
        public long GroupId { get; set; }
    }

    public class BatchWriteValueResult
    {
        public long Uid { get; set; }
        public string BoxNo { get; set; }
        public long DmonId { get; set; }
        public string Value { get; set; }
        public int Result { get; set; }
    }

    public class DataMonitorWriteValueArgs
    {
        public long DataMonitorUid { get; set; }
        public int Type { get; set; }
        public string Value { get; set; }
        public string BoxNo { get; set; }
    }

    /// <summary>
    /// V2 adds DataMonitorName and DataMonitorGroupName beside the uid, plus a Flag int whose
    /// values this type does not define.
    /// </summary>
    public class DataMonitorWriteValueArgsV2
    {
        public string BoxNo { get; set; }
        public long DataMonitorUid { get; set; }
        public string DataMonitorName { get; set; }
        public int Type { get; set; }
        public string Value { get; set; }
        public string DataMonitorGroupName { get; set; }
        public int Flag { get; set; }
    }

    /// <summary>
    /// Value is a bool for the single bit at BitIndex, and BitIndex is a plain int that nothing
    /// here bounds.
    /// </summary>
    public class DmonWriteValueByBitArgsV2
    {
        public long BoxId { get; set; }
        public string BoxNo { get; set; }
        public long DmonId { get; set; }
        public int BitIndex { get; set; }
        public bool Value { get; set; }
    }

    public class MultiBoxWriteValueLogResponse
    {
        public string BoxNo { get; set; }
        public long DmonId { get; set; }
        public string Value { get; set; }
        public int Result { get; set; }
    }

    public class MultiBoxWriteValueResponse
    {
        public int RequestId { get; set; }
    }

    /// <summary>
    /// Results maps each point id to an int code. Its long keys match those of the Values maps in
    /// MultiWriteValueInput and MultiWriteValueRequest, which have the same shape as each other.
    /// </summary>
    public class MultiWriteResult
    {
        public IDictionary<long, int> Results { get; set; }
    }

    public class MultiWriteValueAgainRequest
    {
        public int RequestId { get; set; }
    }

    public class MultiWriteValueInput
    {
        public string BoxNo { get; set; }
        public IDictionary<long, string> Values { get; set; }
    }

    public class MultiWriteValueRequest
    {
        public string BoxNo { get; set; }
        public IDictionary<long, string> Values { get; set; }
    }
}
