/*
 * Defines the data shapes for box alarm events. The internal confirm, recover and trigger entities
 * carry a box id and an alarm definition uid. Recover and trigger also carry a DateTime timestamp.
 * The public SignalR classes hold similar fields under shorter names, with the timestamp as a long
 * that Json.NET reads and writes under the key "t". No conversion between the two sets appears
 * here.
 */
using System;
using ObbeNia.Contract;
using Newtonsoft.Json;

namespace ObbeNia
{
    internal class BoxAlarmConfirmEntity
    {
        public long BoxId { get; set; }

        public long AlarmDefUid { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
    }
    internal class BoxAlarmRecoverEntity
    {
        public long BoxId { get; set; }

        public long AlarmDefUid { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
    }
    public class BoxAlarmSignalRTrigger
    {
        /// <summary>
        /// Json.NET maps this property to the key "t". Being a long, it holds a numeric time rather
        /// than a formatted date.
        /// </summary>
        [JsonProperty("t")]
        public long Timestamp { get; set; }
        public long Id { get; set; }
        public string Value { get; set; }
        public long BoxId { get; set; }
        public string Name { get; set; }
        public DMonStatus Status { get; set; }
        public string Msg { get; set; }
    }
    public class BoxAlarmSignalRRecover
    {
        [JsonProperty("t")]
        public long Timestamp { get; set; }
        public long Id { get; set; }
        public string Value { get; set; }
        public long BoxId { get; set; }
        public string Name { get; set; }
        public string Msg { get; set; }
    }

    /// <summary>
    /// Carries no timestamp and no status, unlike the trigger and recover shapes.
    /// </summary>
    public class BoxAlarmSingalRConfirm
    {
        public long Id { get; set; }
        public string Value { get; set; }
        public long BoxId { get; set; }
        public string Name { get; set; }
        public string Msg { get; set; }


    }
    /// <summary>
    /// The only internal alarm entity that also carries a DMonStatus.
    /// </summary>
    internal class BoxAlarmTriggerEntity
    {
        public long BoxId { get; set; }

        public long AlarmDefUid { get; set; }
        public string Value { get; set; }
        public DMonStatus Status { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
