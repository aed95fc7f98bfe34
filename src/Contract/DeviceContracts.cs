/*
 * Data shapes for the controllers attached to a box and how to reach them: serial and Ethernet PLC
 * settings grouped for download, device specifications with their register ranges, MQTT endpoint
 * settings, and the arguments and results for opening a VNC session to a device. ComPortPlc and
 * EthernetPlc share most protocol fields but differ in transport. The serial one adds line
 * settings, while the Ethernet one adds IP and Port. DownLoadPlcArgs keys serial controllers by
 * int in a dictionary but lists Ethernet ones, and PlcEntity starts both of its lists empty.
 */
using System;
using System.Collections.Generic;

namespace ObbeNia.Contract
{
    public class AddOrUpdatePlcDeviceArgsV2
    {
        public string BoxNo { get; set; }
        public IList<PlcDeviceDtoV2> PlcList { get; set; }
    }

    public class BoxDeviceInfo
    {
        public string DeviceName { get; set; }
        public long ServerId { get; set; }
        public int PortNo { get; set; }
        public long DeviceId { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
    }

    /// <summary>
    /// Serial line parameters (BaudRate, DataBits, StopBits, Parity) sit alongside protocol timing,
    /// packet-assembly limits, station-number range and order fields that are also found on
    /// EthernetPlc.
    /// </summary>
    public class ComPortPlc
    {
        public string Name { get; set; }
        public int PlcResponseTimeout { get; set; }
        public int ProtocolInterval { get; set; }
        public int ProtocolTimeout1 { get; set; }
        public int ProtocolTimeout2 { get; set; }
        public IList<string> SupportedPlcs { get; set; }
        public int Int16Order { get; set; }
        public int Int32Order { get; set; }
        public int FloatOrder { get; set; }
        public int BaudRate { get; set; }
        public int StopBits { get; set; }
        public PlcType PlcType { get; set; }
        public ParityType Parity { get; set; }
        public int DataBits { get; set; }
        public WorkModel WorkingModel { get; set; }
        public int AssembleIntervalBitReg { get; set; }
        public int AssembleIntervalWordReg { get; set; }
        public int BroadcastNo { get; set; }
        public int DefaultStationNo { get; set; }
        public string DriverFileMd5 { get; set; }
        public int Id { get; set; }
        public int MaxPacketsBitReg { get; set; }
        public int MaxPacketsWordReg { get; set; }
        public int MaxStationNo { get; set; }
        public string Mfr { get; set; }
        public int MinStationNo { get; set; }
        public RetryType RetryType { get; set; }
        public bool IsBroadStationNo { get; set; }
        public int AlarmInfDispTms { get; set; }
        public int RetryCount { get; set; }
    }

    public class DeviceSpecification
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int DefaultStationNo { get; set; }
        public int MinStationNo { get; set; }
        public int MaxStationNo { get; set; }
        public SerialPortSettings SerialPortSettings { get; set; }
        public IList<RegisterInfo> Registers { get; set; }
    }

    public class DownLoadPlcArgs
    {
        /// <summary>
        /// The dictionary key is not tied to ComPortPlc.Id by this type. Keys are unique within one
        /// dictionary, so each key maps to at most one controller.
        /// </summary>
        public IDictionary<int, ComPortPlc> ComPortPlcs { get; set; }
        public IList<EthernetPlc> EthernetPlcs { get; set; }
        public string BoxNo { get; set; }
    }

    public class EthernetPlc
    {
        public string IP { get; set; }
        public PlcType PlcType { get; set; }
        public int Port { get; set; }
        public int AssembleIntervalBitReg { get; set; }
        public int AssembleIntervalWordReg { get; set; }
        public int BroadcastNo { get; set; }
        public int DefaultStationNo { get; set; }
        public string DriverFileMd5 { get; set; }
        public int Id { get; set; }
        public int MaxPacketsBitReg { get; set; }
        public int MaxPacketsWordReg { get; set; }
        public int MaxStationNo { get; set; }
        public string Mfr { get; set; }
        public int MinStationNo { get; set; }
        public string Name { get; set; }
        public int PlcResponseTimeout { get; set; }
        public int ProtocolInterval { get; set; }
        public int ProtocolTimeout1 { get; set; }
        public int ProtocolTimeout2 { get; set; }
        public IList<string> SupportedPlcs { get; set; }
        public int Int16Order { get; set; }
        public int Int32Order { get; set; }
        public int FloatOrder { get; set; }
        public bool IsBroadStationNo { get; set; }
        public RetryType RetryType { get; set; }
        public int AlarmInfDispTms { get; set; }
        public int RetryCount { get; set; }
    }

    public class GetDeviceSpecificationArgs
    {
        public int DeviceId { get; set; }
        public DataType DataType { get; set; }
    }

    public class MqttSetting
    {
        public string Host { get; set; }
        public int Port { get; set; }
    }

    public class MqttSettingArgs
    {
        public string BoxNo { get; set; }
        public MqttSetting MqttSetting { get; set; }
    }

    public class OpenVncAckDto
    {
        public int Result { get; set; }
    }

    /// <summary>
    /// The two constructors pick the addressing mode: one targets a device by PlcId, the other by
    /// Ip and Port. The fields of the mode not chosen stay at 0 or null, and with no parameterless
    /// constructor every instance goes through one of the two.
    /// </summary>
    public class OpenVncArgs
    {
        public OpenVncArgs(long plcId, string vncIp, int vncPort, string token)
        {
            PlcId = plcId;
            VncIp = vncIp;
            VncPort = vncPort;
            Token = token;
        }

        public OpenVncArgs(string ip, int port, string vncIp, int vncPort, string token)
        {
            Ip = ip;
            Port = port;
            VncIp = vncIp;
            VncPort = vncPort;
            Token = token;
        }

        public long PlcId { get; set; }
        public string VncIp { get; set; }
        public int VncPort { get; set; }
        public string Token { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
    }

    /// <summary>
    /// The only constructor takes all three endpoint strings and stores them as given.
    /// </summary>
    public class OpenVncDto
    {
        public OpenVncDto(string url, string ws, string wss)
        {
            Url = url;
            Ws = ws;
            Wss = wss;
        }

        public string Url { get; set; }
        public string Ws { get; set; }
        public string Wss { get; set; }
    }

    public class PlcDevice
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class PlcDeviceDtoV2
    {
        public long DeviceId { get; set; }
        public int PortNo { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Both lists start empty rather than null, so callers can add to them or enumerate them right
    /// away. A caller or serializer can still replace either list with null.
    /// </summary>
    public class PlcEntity
    {
        public IList<ComPortPlc> ComPortPlcs { get; set; } = new List<ComPortPlc>();
        public IList<EthernetPlc> EthernetPlcs { get; set; } = new List<EthernetPlc>();
    }

    /// <summary>
    /// MinMainAddress, MaxMainAddress, MinSubIndex and MaxSubIndex give bounds for a register's
    /// addressing, but this type does not enforce them.
    /// </summary>
    public class RegisterInfo
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public DataWidth IoWidth { get; set; }
        public int MainAddressWidth { get; set; }
        public int MinMainAddress { get; set; }
        public int MaxMainAddress { get; set; }
        public AddressRadixType MainAddressType { get; set; }
        public AddressRadixType SubAddressType { get; set; }
        public bool IsBigEndian { get; set; }
        public int SubAddressLength { get; set; }
        public int SubIndexType { get; set; }
        public int MinSubIndex { get; set; }
        public int MaxSubIndex { get; set; }
    }

    /// <summary>
    /// Parity is a raw int here, while ComPortPlc uses the ParityType enum.
    /// </summary>
    public class SerialPortSettings
    {
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public int Parity { get; set; }
        public int StopBits { get; set; }
    }

    public class VNCDeviceDto
    {
        public string Ip { get; set; }
        public long PlcId { get; set; }
        public int Port { get; set; }
        public string Password { get; set; }
        public string Alias { get; set; }
        public string PlcName { get; set; }
    }

    public class VNCTokenDto
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public string Token { get; set; }
    }

    public enum AddressRadixType
    {
    }

    public enum ParityType
    {
    }

    /// <summary>
    /// The single member has value 0, so a default PlcType equals it.
    /// </summary>
    public enum PlcType
    {
        无PLC = 0
    }

    public enum RetryType
    {
    }

    public enum WorkModel
    {
    }

    /// <summary>
    /// The only member has value 1, so the default value 0 matches no named width.
    /// </summary>
    public enum DataWidth
    {
        byte_ignored = 1
    }
}
