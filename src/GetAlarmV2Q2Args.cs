/*
 * Carries the ids, time window and limit of an alarm history query and shapes how they appear in
 * JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObbeNia
{
    /// <summary>
    /// 返回指定时间范围内的报警历史数据，支持实时报警数据
    /// </summary>
    public class GetAlarmV2Q2Args
    {
        public GetAlarmV2Q2Args(IList<long> ids, DateTime beginTime, DateTime endTime, int limit)
        {
            Ids = ids;
            BeginTime = beginTime;
            EndTime = endTime;
            Limit = limit;
        }

        public IList<long> Ids { get; set; }
        /// <summary>
        /// Newtonsoft writes the window only through these computed properties, as beginTime and
        /// endTime. Each is read through JsEpochTime at serialization time, while the DateTime
        /// properties themselves are ignored.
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
