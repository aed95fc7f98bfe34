/*
 * Declares the request and reply shapes for history data: channel definitions in a first form with
 * many register settings and a V2 form of only Id and Name, history items, queries over a time
 * window, and results grouped per channel, per row or as flat records. Every type is a bag of
 * public settable properties, and only Hdata has a constructor. So nothing here checks ranges,
 * nulls or agreement between fields, unset strings and lists stay null, and unset numbers stay
 * zero.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia.Contract
{
    /// <summary>
    /// BoxId and BoxNo both name the box, and nothing here makes them agree. Control repeats most
    /// of the top-level register fields as an HDataControlArgs, and this type does not tie
    /// IsControl to Control being set.
    /// </summary>
    public class AddHDataDefinitionArgs
    {
        public string Name { get; set; }
        public long BoxId { get; set; }
        public int RecordingPeriod { get; set; }
        public string Desc { get; set; }
        public int StationNo { get; set; }
        public long DeviceId { get; set; }
        public DataType DataType { get; set; }
        public long RegId { get; set; }
        public int RegWidth { get; set; }
        public int IntDigits { get; set; }
        public int FracDigits { get; set; }
        public string MainAddress { get; set; }
        public int SubAddress { get; set; }
        public int SubIndex { get; set; }
        public long ServiceId { get; set; }
        public int Port { get; set; }
        public bool IsControl { get; set; }
        public HDataControlArgs Control { get; set; }
        public string BoxNo { get; set; }
    }

    /// <summary>
    /// The V2 add sends one box by number and a list of bare Id and Name pairs; an Id the caller
    /// leaves unset is zero.
    /// </summary>
    public class AddHdataDefArgsV2
    {
        public string BoxNo { get; set; }
        public IList<HdataDefinitionDtoV2> AddHdatas { get; set; }
    }

    /// <summary>
    /// Same shape as UpdateHdataItemArgs, so only the type tells an add from an update; the items
    /// are Entity.HdataItem objects as the caller built them.
    /// </summary>
    public class AddHdataItemArgs
    {
        public string BoxNo { get; set; }
        public IList<Entity.HdataItem> HdataItems { get; set; }
    }

    public class ByChannelHistoryData
    {
        public IList<HdataChannelData> Channels { get; set; }
    }

    /// <summary>
    /// Cells are typed object, so readers must cast each one, unlike ByChannelHistoryData, which
    /// keeps a typed Hdata list per channel.
    /// </summary>
    public class ByRowHistoryData
    {
        /// <summary>One row per time: [JS epoch ms, value of each channel in the asked order (null where none)].</summary>
        public IList<IList<object>> Rows { get; set; }
    }

    /// <summary>
    /// Same selection as GetHistoryDataArgs but without Limit or TimeRange, so only StartTime and
    /// EndTime narrow it.
    /// </summary>
    public class ExportHistoryDataCsvArgs
    {
        public string BoxNo { get; set; }
        public IList<string> HdataChannelNames { get; set; }
        public string HdataItemName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// Picks one definition by Uid. StartTime and EndTime keep whatever DateTime Kind the caller
    /// gave, and MaxCount is a plain int that nothing here keeps above zero.
    /// </summary>
    public class GetHDataArgs
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int MaxCount { get; set; }
        public long Uid { get; set; }
        public DataType DataType { get; set; }
    }

    public class GetHistoryDataArgs
    {
        public string BoxNo { get; set; }
        public IList<string> HdataChannelNames { get; set; }
        public string HdataItemName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Limit { get; set; }
        public int TimeRange { get; set; }
    }

    public class GetSomeHdataArgsV2
    {
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
    }

    /// <summary>
    /// Ids and Names can both be set; this type does not say which one rules when both are filled
    /// or when both are null.
    /// </summary>
    public class GetSomeHdataItemArgs
    {
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
        public IList<string> Names { get; set; }
    }

    /// <summary>
    /// The control block that HistoryItemDefinition nests. Compared with HDataControlArgs, the form
    /// used in add and update requests, it names the server ServerId rather than ServiceId, uses
    /// RegisterId and RegisterWidth, spells the state Status rather than Statue, and adds Ip and
    /// PortNo.
    /// </summary>
    public class HControl
    {
        public long ServerId { get; set; }
        public int Port { get; set; }
        public long DeviceId { get; set; }
        public string MainAddress { get; set; }
        public long RegisterId { get; set; }
        public int RegisterWidth { get; set; }
        public int StationNo { get; set; }
        public int Status { get; set; }
        public int SubIndex { get; set; }
        public int SubAddress { get; set; }
        public DataType DataType { get; set; }
        public string Ip { get; set; }
        public int PortNo { get; set; }
    }

    public class HDataControlArgs
    {
        public long ServiceId { get; set; }
        public int Port { get; set; }
        public int StationNo { get; set; }
        public long DeviceId { get; set; }
        public long RegId { get; set; }
        public int RegWidth { get; set; }
        public string MainAddress { get; set; }
        public int SubAddress { get; set; }
        public int SubIndex { get; set; }
        public DataType DataType { get; set; }
        public int Statue { get; set; }
    }

    /// <summary>
    /// The only constructor takes both values, so every Hdata built in code starts with a time and
    /// a value, though the setters can change them later. Value is object, so its runtime type is
    /// whatever the producer stored.
    /// </summary>
    public class Hdata
    {
        public Hdata(DateTime timestamp, object value)
        {
            Timestamp = timestamp;
            Value = value;
        }

        public DateTime Timestamp { get; set; }
        public object Value { get; set; }
    }

    public class HdataChannelData
    {
        public string Name { get; set; }
        public List<Hdata> Data { get; set; }
        public long Id { get; set; }
    }

    public class HdataDefinitionDtoV2
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class HdataNameConvertUidEntity
    {
        public IList<long> ChannelsUids { get; set; }
    }

    /// <summary>
    /// A flat sample with the time as a JS epoch count of milliseconds and the value already turned
    /// into a string, where Hdata keeps a DateTime and an object.
    /// </summary>
    public class HistoryData
    {
        public long TimeJsEpoch { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Reads one series by Name; HistoryDataQuery2 reads several by Ids over the same BeginTime to
    /// EndTime window with the same int Limit.
    /// </summary>
    public class HistoryDataQuery
    {
        public string BoxNo { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Name { get; set; }
        public int Limit { get; set; }
    }

    public class HistoryDataQuery2
    {
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Limit { get; set; }
    }

    /// <summary>
    /// Carries Id and Name with each sample, so samples of several series can share one flat list.
    /// </summary>
    public class HistoryDataV2
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public DateTime Timestamp { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The read form of a definition, with longer field names than the add and update args. It adds
    /// IP, PortNo and ServerId fields and holds the control block as an HControl.
    /// </summary>
    public class HistoryItemDefinition
    {
        public long Uid { get; set; }
        public DataType DataType { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public int RecordingPeriod { get; set; }
        public int IntegralDigits { get; set; }
        public int FractionalDigits { get; set; }
        public long DeviceId { get; set; }
        public string MainAddress { get; set; }
        public int SubIndex { get; set; }
        public int SubAddress { get; set; }
        public int StationNo { get; set; }
        public long RegisterId { get; set; }
        public int RegisterWidth { get; set; }
        public bool IsControl { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public int PortNo { get; set; }
        public long ServerId { get; set; }
        public HControl HDataControl { get; set; }
    }

    public class RemoveHdataArgsV2
    {
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
    }

    public class RemoveHdataItemArgs
    {
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
        public IList<string> Names { get; set; }
    }

    public class RemoveHistoryDefinitionArgs
    {
        public long Uid { get; set; }
        public string BoxNo { get; set; }
    }

    /// <summary>
    /// Field for field AddHDataDefinitionArgs plus Uid. Every field is a whole value, so an unset
    /// one holds null or zero and can't be told apart from a value given on purpose.
    /// </summary>
    public class UpdateHDataDefinitionArgs
    {
        public long Uid { get; set; }
        public string Name { get; set; }
        public long BoxId { get; set; }
        public int RecordingPeriod { get; set; }
        public string Desc { get; set; }
        public int StationNo { get; set; }
        public long DeviceId { get; set; }
        public DataType DataType { get; set; }
        public long RegId { get; set; }
        public int RegWidth { get; set; }
        public int IntDigits { get; set; }
        public int FracDigits { get; set; }
        public string MainAddress { get; set; }
        public int SubAddress { get; set; }
        public int SubIndex { get; set; }
        public long ServiceId { get; set; }
        public int Port { get; set; }
        public bool IsControl { get; set; }
        public HDataControlArgs Control { get; set; }
        public string BoxNo { get; set; }
    }

    public class UpdateHdataDefArgsV2
    {
        public string BoxNo { get; set; }
        public IList<HdataDefinitionDtoV2> UpdateHdatas { get; set; }
    }

    public class UpdateHdataItemArgs
    {
        public string BoxNo { get; set; }
        public IList<Entity.HdataItem> HdataItems { get; set; }
    }
}
