/*
 * Carries the ids, time window and limit of a history data query and shapes how they appear in
 * JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObbeNia
{
    /// <summary>
    /// 返回指定时间范围内的历史数据，支持实时动态数据
    /// </summary>
    public class GetHdataV2Q2Args
    {
        public GetHdataV2Q2Args(IList<long> ids, DateTime beginTime, DateTime endTime, int limit)
        {
            Ids = ids;
            BeginTime = beginTime;
            EndTime = endTime;
            Limit = limit;
        }

        public IList<long> Ids { get; set; }
        /// <summary>
        /// The DateTime window is serialized only through these JsEpochTime values named beginTime
        /// and endTime; Ids and Limit keep their property names.
        /// </summary>
        [JsonProperty("beginTime")]
        public long BeginTimeJsEpoch => BeginTime.JsEpochTime();
        [JsonProperty("endTime")]
        public long EndTimeJsEpoch => EndTime.JsEpochTime();
        [JsonIgnore]
        public DateTime BeginTime { get; set; }
        [JsonIgnore]
        public DateTime EndTime { get; set; }

        public int Limit { get; set; }
    }

}
