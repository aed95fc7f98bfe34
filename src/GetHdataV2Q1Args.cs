/*
 * Carries a history data query for one box, filtered by item name, with a time window and result
 * limit, shaped for JSON.
 */
using Newtonsoft.Json;
using System;

namespace ObbeNia
{
    /// <summary>
    /// 返回指定时间范围内的历史数据，返回盒子的子区域中包含名字为name的监控项的数据
    /// </summary>
    public class GetHdataV2Q1Args
    {
        public GetHdataV2Q1Args(DateTime beginTime, DateTime endTime, long boxId, string name, int limit)
        {
            BeginTime = beginTime;
            EndTime = endTime;
            BoxId = boxId;
            Name = name;
            Limit = limit;
        }

        /// <summary>
        /// Only the computed epoch values reach the JSON, under beginTime and endTime. Because they
        /// are computed on each read, changing BeginTime or EndTime after construction changes what
        /// is serialized.
        /// </summary>
        [JsonProperty("beginTime")]
        public long BeginTimeJsEpoch => BeginTime.JsEpochTime();

        [JsonProperty("endTime")]
        public long EndTimeJsEpoch => EndTime.JsEpochTime();

        [JsonIgnore]        
        public DateTime BeginTime { get; set; }

        [JsonIgnore]
        public DateTime EndTime { get; set; }

        public long BoxId { get; set; }

        public string Name { get; set; }

        public int Limit { get; set; }
    }
}
