/*
 * Data shapes for registering, grouping, locating and configuring boxes, each identified by a
 * BoxNo string, plus the box records and connection states returned for them. Box is a flat view
 * that carries the API and SignalR URLs directly. BoxRegistration and BoxRegistrationDto instead
 * wrap an FBox, whose CommServer holds the same pair of URLs. Group types hold either Box or
 * BoxRegistrationDto lists. Only BoxArgs and IdArgs define constructors; every other type is a
 * property bag whose unset members keep their default values.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia.Contract
{
    public class AddBoxGroupArgs
    {
        public string Name { get; set; }
    }

    public class BatchBoxListArgs
    {
        public IList<RegisterBoxArgs> BatchBoxes { get; set; }
    }

    public class Box
    {
        public string Alias { get; set; }
        public long BoxId { get; set; }
        public string ApiBaseUrl { get; set; }
        public string SignalrUrl { get; set; }
        public string BoxNo { get; set; }
        public BoxTypes BoxType { get; set; }
        public BoxConnectionState ConnectionState { get; set; }
        public bool Disabled { get; set; }
        public bool Owned { get; set; }
        public NetworkTypes NetworkType { get; set; }
    }

    /// <summary>
    /// The parameterless constructor leaves BoxNo null. It serves callers that set the property
    /// afterwards and serializers that need a default constructor.
    /// </summary>
    public class BoxArgs
    {
        public BoxArgs()
        {
        }

        public BoxArgs(string boxNo)
        {
            BoxNo = boxNo;
        }

        public string BoxNo { get; set; }

        /// <summary>
        /// Returns BoxNo unchanged, including null when BoxNo was never set.
        /// </summary>
        public string BoxPrivateNo()
        {
            return BoxNo;
        }
    }

    public class BoxCollectionArgs
    {
        public IList<string> BoxNos { get; set; }
    }

    public class BoxGroup
    {
        public string Name { get; set; }
        public List<Box> Boxes { get; set; }
        public long Uid { get; set; }
    }

    public class BoxGroupDto
    {
        public string Name { get; set; }
        public IList<BoxRegistrationDto> BoxRegs { get; set; }
        public long Id { get; set; }
    }

    /// <summary>
    /// Latitude and Longitude are plain doubles with no range check, so an unset instance reads as
    /// 0, 0.
    /// </summary>
    public class BoxLocation
    {
        public string BoxNo { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Address { get; set; }
    }

    /// <summary>
    /// Raw numeric cell identifiers; this type does no validation of their ranges.
    /// </summary>
    public class BoxPosition
    {
        public long CellId { get; set; }
        public int Mcc { get; set; }
        public int Mnc { get; set; }
        public int Lac { get; set; }
    }

    public class BoxRegistration
    {
        public FBox Box { get; set; }
        public string Alias { get; set; }
        public BoxGroupDto Group { get; set; }
        public long Id { get; set; }
    }

    public class BoxRegistrationDto
    {
        public string Alias { get; set; }
        public FBox Box { get; set; }
        public bool Owned { get; set; }
        public long Id { get; set; }
    }

    public class BoxSettingTypeDtoResp
    {
        public BoxSettingType Type { get; set; }
        public string Value { get; set; }
    }

    public class BoxStateEntity
    {
        public BoxConnectionState State { get; set; }
        public string BoxNo { get; set; }
    }

    public class BoxStateLog
    {
        public BoxConnectionState State { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class CellLocationResult
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Address { get; set; }
    }

    public class ChangeBoxGroupArgs
    {
        public string BoxNo { get; set; }
        public long GroupId { get; set; }
    }

    public class ChangeBoxOwnerArgsV2
    {
        public string BoxNo { get; set; }
        public string UserName { get; set; }
    }

    public class CommServer
    {
        public string ApiBaseUrl { get; set; }
        public string SignalrUrl { get; set; }
    }

    /// <summary>
    /// Box record nested in registrations. Its CommServer groups the API and SignalR endpoints that
    /// Box exposes as flat properties.
    /// </summary>
    public class FBox
    {
        public string BoxNo { get; set; }
        public long Id { get; set; }
        public CommServer CommServer { get; set; }
        public int CurrentSessionId { get; set; }
        public BoxConnectionState ConnectionState { get; set; }
        public BoxTypes BoxType { get; set; }
        public bool Disabled { get; set; }
        public NetworkTypes NetworkType { get; set; }
        public string Memo { get; set; }
    }

    public class GetBoxGroupArgs
    {
        public long Uid { get; set; }
    }

    public class GetBoxSettingArgs
    {
        public string BoxNo { get; set; }
        public IList<BoxSettingType> BoxSettingTypes { get; set; }
    }

    public class GetLocationArgs
    {
        public IList<string> BoxNos { get; set; }
    }

    /// <summary>
    /// Generic single-id request. The only constructor takes the id, so there is no parameterless
    /// constructor for serializers that require one.
    /// </summary>
    public class IdArgs<T>
    {
        public IdArgs(T id)
        {
            Id = id;
        }

        public T Id { get; set; }
    }

    /// <summary>
    /// BoxGroupId is a string here, while ChangeBoxGroupArgs.GroupId and BoxGroupDto.Id are long.
    /// Callers therefore pass the group id in text form.
    /// </summary>
    public class RegisterBoxArgs
    {
        public string BoxNo { get; set; }
        public string Alias { get; set; }
        public string BoxGroupId { get; set; }
        public string BoxPassword { get; set; }
        public string GroupName { get; set; }
    }

    public class RemoveBoxGroupArgs
    {
        public long Uid { get; set; }
    }

    public class RemoveTargetArgs
    {
        public long Uid { get; set; }
    }

    public class SetBoxDeviceConfigurationSourceArgs
    {
        public string BoxNo { get; set; }
        public int Source { get; set; }
    }

    /// <summary>
    /// Each SetItemEnabledDto switches one BoxSettingType on or off, so one request can change
    /// several settings of a single box.
    /// </summary>
    public class SetItemEnabledArgs
    {
        public string BoxNo { get; set; }
        public IList<SetItemEnabledDto> SetItemEnabledDtos { get; set; }
    }

    public class UnregisterBoxArgs
    {
        public string BoxNo { get; set; }
    }

    public class UpdateBoxArgs
    {
        public string BoxNo { get; set; }
        public string Alias { get; set; }
    }

    public class UpdateBoxArgsV2
    {
        public string BoxNo { get; set; }
        public string Alias { get; set; }
    }

    public class UpdateBoxGroupArgs
    {
        public long Uid { get; set; }
        public string Name { get; set; }
    }

    public class UpdateRefreshTimeArgs
    {
        public string BoxNo { get; set; }
        public int IntervalTime { get; set; }
    }

    public class SetItemEnabledDto
    {
        public BoxSettingType Type { get; set; }
        public bool Enabled { get; set; }
    }

    public class DeviceTagMapper
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Values start at 1, so a default-initialized BoxConnectionState is 0, which matches no named
    /// member.
    /// </summary>
    public enum BoxConnectionState
    {
        Online = 1,
        Offline = 2
    }

    public enum BoxTypes
    {
        RK9738 = 0
    }

    public enum NetworkTypes
    {
    }

    /// <summary>
    /// No explicit values are set, so Dmon is 0, Alarm is 1 and Hdata is 2. Reordering the members
    /// changes these numeric codes.
    /// </summary>
    public enum BoxSettingType
    {
        Dmon,
        Alarm,
        Hdata
    }
}
