/*
 * Two small holders that pair a box number with its numeric id, one of them also with a new
 * connection state.
 */
using System;
using System.Collections.Generic;
using ObbeNia.Contract;

namespace ObbeNia
{
    public class BoxConnectionStateItem
    {
        public string BoxNo { get; set; }
        public BoxConnectionState NewState { get; set; }
        public long BoxUid { get; set; }
    }

    public class FBoxCache
    {
        public long BoxId { get; set; }
        public string BoxNo { get; set; }
    }
}
