/*
 * A request body naming a history item and its channels; BoxNo keeps its default JSON name while
 * the other two are renamed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObbeNia
{
    public class HistoryUidConverToNameArgs
    {
        public string BoxNo { get; set; }
        [JsonProperty("name")]
        public string HdataItemName { get; set; }
        [JsonProperty("cnames")]
        public IList<string> HdataChannelNames { get; set; }
    }
}
