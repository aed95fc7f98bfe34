/*
 * Data shapes for data monitoring points and their groups on a box: requests that add, update,
 * remove, start, stop and read points, plus the definition, group and value records returned. A
 * point can be addressed by numeric id, by plain name, or by a pair of strings for group and name.
 * The V2 shapes batch several ids or items under one BoxNo. All types are property bags with no
 * logic, so unset lists stay null and unset numbers stay 0.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia.Contract
{
    /// <summary>
    /// Register-level point. The service, port, station, device, register and address fields locate
    /// the source value, and DMonGroupUid places the new point in a group.
    /// </summary>
    public class AddDataMonitorDefinitionArgs
    {
        public string BoxNo { get; set; }
        public decimal DeadZone { get; set; }
        public int FracDigits { get; set; }
        public long ServiceId { get; set; }
        public int PortNo { get; set; }
        public int StationNo { get; set; }
        public long DeviceId { get; set; }
        public long RegId { get; set; }
        public string MainAddress { get; set; }
        public int SubAddress { get; set; }
        public int SubIndex { get; set; }
        public int RegWidth { get; set; }
        public DataType DataType { get; set; }
        public PrivilegeType PrivilegeType { get; set; }
        public long DMonGroupUid { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public int IntDigits { get; set; }
        public bool TrafficSaving { get; set; }
        public string Unit { get; set; }
    }

    public class AddDataMonitorGroupArgs
    {
        public string BoxNo { get; set; }
        public string Name { get; set; }
    }

    public class AddDmonsArgsV2
    {
        public string BoxNo { get; set; }
        public IList<DmonItemDtoV2> AddDmons { get; set; }
    }

    public class BoxDMonGroupsDtoV2
    {
        public IList<DmonItemDtoV2> Items { get; set; }
        public string Name { get; set; }
        public long Id { get; set; }
    }

    public class DMonEntry
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string BoxNo { get; set; }
        public long BoxId { get; set; }
    }

    /// <summary>
    /// Read-back form of a point, whose field types differ from the add and update arguments.
    /// MainAddress is an int here but a string there. RegisterId and DeviceId are int rather than
    /// long. RegisterWidth is a DataWidth enum instead of an int width.
    /// </summary>
    public class DataMonitorDefinition
    {
        public string Description { get; set; }
        public DataType DataType { get; set; }
        public int FractionalDigits { get; set; }
        public int IntegralDigits { get; set; }
        public int MainAddress { get; set; }
        public string Name { get; set; }
        public PrivilegeType Privilege { get; set; }
        public int RegisterId { get; set; }
        public DataWidth RegisterWidth { get; set; }
        public int SubAddress { get; set; }
        public int SubIndex { get; set; }
        public long Uid { get; set; }
        public int UpdateInterval { get; set; }
        public bool ZeroPaddingLeft { get; set; }
        public bool ZeroPaddingRight { get; set; }
        public int ServerId { get; set; }
        public int PortNo { get; set; }
        public int StationNo { get; set; }
        public int DeviceId { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Unit { get; set; }
        public long DMonGroupUid { get; set; }
    }

    public class DataMonitorGroup
    {
        public long Uid { get; set; }
        public string GroupName { get; set; }
        public IList<DataMonitorDefinition> DataMonitorDefinitions { get; set; }
    }

    public class DataMonitorGroupArgs
    {
        public long DataMonitorGroupUid { get; set; }
        public string BoxNo { get; set; }
    }

    public class DataMonitorGroupsArgs
    {
        public IList<long> DataMonitorGroupList { get; set; }
        public string BoxNo { get; set; }
    }

    public class DataMonitorPointArgs
    {
        public long DataMonitorUid { get; set; }
        public string BoxNo { get; set; }
    }

    public class DataMonitorPointsArgs
    {
        public IList<long> DataMonitorList { get; set; }
        public string BoxNo { get; set; }
    }

    /// <summary>
    /// Each entry is a pair of strings. This type does not fix which tuple item holds the group and
    /// which holds the point name.
    /// </summary>
    public class DataMonitorPointsByGroupedNameArgs
    {
        public IList<Tuple<string, string>> DataMonitorList { get; set; }
        public string BoxNo { get; set; }
    }

    public class DataMonitorPointsByNameArgs
    {
        public string BoxNo { get; set; }
        public IList<string> DataMonitorList { get; set; }
    }

    /// <summary>
    /// Carries both GroupId and GroupName for the point's group, and nothing here keeps the two in
    /// agreement.
    /// </summary>
    public class DmonItemDtoV2
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public DeviceTagMapper DeviceTagMapper { get; set; }
        public string TagName { get; set; }
        public string GroupName { get; set; }
        public long GroupId { get; set; }
    }

    /// <summary>
    /// Offers three independent selectors: NamesWithGroup, Names and Ids. This type does not say
    /// which one wins when several are set, and Timeout and ExpireIn carry no stated unit.
    /// </summary>
    public class GetDMonValueArgs
    {
        public IList<Tuple<string, string>> NamesWithGroup { get; set; }
        public IList<string> Names { get; set; }
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
        public int Timeout { get; set; }
        public bool UseCache { get; set; }
        public int ExpireIn { get; set; }
    }

    public class GetDMonitorGroupArgs
    {
        public long Uid { get; set; }
        public string BoxNo { get; set; }
    }

    public class GetDMonitorGroupsArgs
    {
        public string BoxNo { get; set; }
    }

    public class GetDataMonitorDefArgs
    {
        public long Uid { get; set; }
        public string BoxNo { get; set; }
    }

    public class GetDmonDataSourceIdArgs
    {
        public long DmonId { get; set; }
        public string BoxNo { get; set; }
    }

    public class GetSomeDmonItemsArgsV2
    {
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
    }

    public class RemoveDataMonDefArgsV2
    {
        public string BoxNo { get; set; }
        public IList<long> Ids { get; set; }
    }

    public class RemoveDataMonitorDefinitionArgs
    {
        public long Uid { get; set; }
        public string BoxNo { get; set; }
    }

    public class RemoveDataMonitorGroupArgs
    {
        public long GroupUid { get; set; }
        public string BoxNo { get; set; }
    }

    /// <summary>
    /// Start and stop requests share the same shape: a BoxNo and a list of point names.
    /// </summary>
    public class StartDmonItemByNamesArgs
    {
        public string BoxNo { get; set; }
        public IList<string> Names { get; set; }
    }

    public class StopDmonItemByNamesArgs
    {
        public string BoxNo { get; set; }
        public IList<string> Names { get; set; }
    }

    /// <summary>
    /// Has the same fields as AddDataMonitorDefinitionArgs, plus DMonUid to pick the point and
    /// UpdateInterval, which the add form lacks.
    /// </summary>
    public class UpdateDataMonitorDefinitionArgs
    {
        public string BoxNo { get; set; }
        public decimal DeadZone { get; set; }
        public int FracDigits { get; set; }
        public long DMonUid { get; set; }
        public long ServiceId { get; set; }
        public int PortNo { get; set; }
        public int StationNo { get; set; }
        public long DeviceId { get; set; }
        public long RegId { get; set; }
        public string MainAddress { get; set; }
        public int SubAddress { get; set; }
        public int SubIndex { get; set; }
        public int RegWidth { get; set; }
        public DataType DataType { get; set; }
        public int UpdateInterval { get; set; }
        public PrivilegeType PrivilegeType { get; set; }
        public long DMonGroupUid { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public int IntDigits { get; set; }
        public bool TrafficSaving { get; set; }
        public string Unit { get; set; }
    }

    public class UpdateDataMonitorGroupArgs
    {
        public string BoxNo { get; set; }
        public string Name { get; set; }
        public long Uid { get; set; }
    }

    public class UpdateDmonArgsV2
    {
        public string BoxNo { get; set; }
        public IList<DmonItemDtoV2> UpdateDmonList { get; set; }
    }

    public enum DMonStatus
    {
    }

    public enum PrivilegeType
    {
    }
}
