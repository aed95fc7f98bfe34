using System;
using System.Collections.Generic;

namespace ObbeNia.Contract
{
    public class BatchControlGroupResult
    {
    }

    public class BatchControlWriteRequest
    {
    }

    public class BatchControlWriteSingleItemRequest
    {
        public long Uid { get; set; }
    }

    public class BatchWriteValueRecordRequest
    {
    }

    public class BatchWriteValueResult
    {
    }

    public class DataMonitorWriteValueArgs
    {
        public long DataMonitorUid { get; set; }
        public int Type { get; set; }
        public string Value { get; set; }
        public string BoxNo { get; set; }
    }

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

    public class DmonWriteValueByBitArgsV2
    {
        public long BoxId { get; set; }
        public string BoxNo { get; set; }
    }

    public class MultiBoxWriteValueLogResponse
    {
    }

    public class MultiBoxWriteValueResponse
    {
    }

    public class MultiWriteResult
    {
    }

    public class MultiWriteValueAgainRequest
    {
    }

    public class MultiWriteValueInput
    {
        public string BoxNo { get; set; }
    }

    public class MultiWriteValueRequest
    {
    }
}
