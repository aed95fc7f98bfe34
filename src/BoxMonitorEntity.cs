/*
 * Holds a monitored point's value in two shapes: an internal one with a DateTime timestamp, and a
 * public SignalR one whose timestamp is a long serialized under "t".
 */
using System;
using ObbeNia.Contract;
using Newtonsoft.Json;

namespace ObbeNia
{
    internal class BoxMonitorEntity
    {
        public long BoxUid { get; set; }
        public string Name { get; set; }
        public long DMonUid { get; set; }
        /// <summary>
        /// Typed as object, so any value can be held, and numbers are boxed.
        /// </summary>
        public object Value { get; set; }

        public DMonStatus Status { get; set; }

        public string GroupName { get; set; }

        public DateTime Timestamp { get; set; }
    }

    public class BoxMonitorSignalREntity
    {
        public long Id { get; set; }
        public object Value { get; set; }
        public string Name { get; set; }

        public string gname { get; set; }

        public DMonStatus Status { get; set; }
        [JsonProperty("t")]
        public long Timestamp { get; set; }
    }

}
