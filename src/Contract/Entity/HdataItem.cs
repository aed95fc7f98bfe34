/*
 * Shapes for Hdata items. An HdataItem holds a list of HdataChannel entries, and each entry names
 * its source through the same DeviceTagMapper and TagName pair used by the V2 alarm and data
 * monitor items.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia.Contract.Entity
{
    public class HdataChannel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public DeviceTagMapper DeviceTagMapper { get; set; }
        public string TagName { get; set; }
    }

    public class HdataItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public IList<HdataChannel> Channels { get; set; }
    }
}
