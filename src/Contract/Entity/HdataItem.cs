using System;
using System.Collections.Generic;

namespace ObbeNia.Contract.Entity
{
    public class HdataChannel
    {
        public DeviceTagMapper DeviceTagMapper { get; set; }
        public string TagName { get; set; }
    }

    public class HdataItem
    {
        public IList<HdataChannel> Channels { get; set; }
    }
}
