/*
 * Fetches the PLC configuration from the main box server and turns each JSON entry into an
 * Ethernet or serial-port PLC object, grouped in one PlcEntity. The request goes through
 * _mainBoxServerAccessor using the GetPlcs path from _boxProcessHelper. The response is read as
 * dynamic, and each entry is routed by its connType field. Only after that is the result written
 * to _fBoxCacheManager.PlcEntityCache, which each successful call replaces, and then returned.
 */
using ObbeNia.Contract;
using ObbeNia.NetHttp;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Nito.AsyncEx;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObbeNia
{
    /// <summary>
    /// FBox客户端管理器，用于 FBox 客户端交互
    /// </summary>
    public partial class FBoxClientManager : IFBoxClientManager
    {
        /// <summary>
        /// 获取配置的PLC
        /// </summary>
        /// <returns></returns>
        public async Task<PlcEntity> GetPlcs()
        {
            // No request body is sent; the endpoint alone selects the data.
            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetPlcs, null);
            // A non-success status throws here, before anything is parsed, so the cached entity
            // keeps its previous value when the server call fails.
            response.EnsureSuccessStatusCode();
            // The body is read as dynamic, so every field used below is looked up by name only at
            // runtime and is not checked at compile time.
            dynamic plcsResp = await response.Content.ReadAsAsync<dynamic>().ConfigureAwait(false);
            var plcEntity = new PlcEntity();
            // A null body skips the loop, so an empty PlcEntity is still cached and returned.
            if (plcsResp!= null)
            {
                foreach (var plc in plcsResp)
                {
                    // connType 1 marks an Ethernet PLC, whose connection and timing settings sit
                    // under ethParams.
                    if (plc.connType == 1)
                    {
                        // Identity and station fields come from the entry's top level, and byte
                        // orders come from byteOrders. The @class prefix only escapes the C#
                        // keyword; its integer value is cast to PlcType.
                        var ethernetPlc = new EthernetPlc()
                        {
                            IP = plc.ethParams.ip,
                            PlcType = (PlcType)plc.@class,
                            Port = plc.ethParams.port,
                            AssembleIntervalBitReg = plc.ethParams.assembleIntervalBitReg,
                            AssembleIntervalWordReg = plc.ethParams.assembleIntervalWordReg,
                            BroadcastNo = plc.broadcastNo,
                            DefaultStationNo = plc.defaultStationNo,
                            DriverFileMd5 = plc.driverFileMd5,
                            Id = plc.id,
                            MaxPacketsBitReg = plc.ethParams.maxPacketsBitReg,
                            MaxPacketsWordReg = plc.ethParams.maxPacketsWordReg,
                            MaxStationNo = plc.maxStationNo,
                            Mfr = plc.mfr,
                            MinStationNo = plc.minStationNo,
                            Name = plc.name,
                            PlcResponseTimeout = plc.ethParams.plcResponseTimeout,
                            ProtocolInterval = plc.ethParams.protocolInterval,
                            ProtocolTimeout1 = plc.ethParams.protocolTimeout1,
                            ProtocolTimeout2 = plc.ethParams.protocolTimeout2,
                            SupportedPlcs = ((JArray)plc.supportedPlcs).ToObject<IList<string>>(),
                            Int16Order = plc.byteOrders.u16,
                            Int32Order = plc.byteOrders.u32,
                            FloatOrder = plc.byteOrders.@float
                        };
                        plcEntity.EthernetPlcs.Add(ethernetPlc);
                        // Skips the serial check for an entry already handled as Ethernet.
                        continue;
                    }
                    // connType 0 marks a serial-port PLC. An entry with any other connType is
                    // added to neither list.
                    if (plc.connType == 0)
                    {
                        // This mirrors the Ethernet mapping but reads comPortParams. The integer
                        // parity and workingMode values are cast to ParityType and WorkModel.
                        var comPortPlc = new ComPortPlc()
                        {
                            BaudRate = plc.comPortParams.baudRate,
                            StopBits = plc.comPortParams.stopBits,
                            PlcType = (PlcType)plc.@class,
                            Parity = (ParityType)plc.comPortParams.parity,
                            DataBits = plc.comPortParams.dataBits,
                            WorkingModel = (WorkModel)plc.comPortParams.workingMode,
                            AssembleIntervalBitReg = plc.comPortParams.assembleIntervalBitReg,
                            AssembleIntervalWordReg = plc.comPortParams.assembleIntervalWordReg,
                            BroadcastNo = plc.broadcastNo,
                            DefaultStationNo = plc.defaultStationNo,
                            DriverFileMd5 = plc.driverFileMd5,
                            Id = plc.id,
                            MaxPacketsBitReg = plc.comPortParams.maxPacketsBitReg,
                            MaxPacketsWordReg = plc.comPortParams.maxPacketsWordReg,
                            MaxStationNo = plc.maxStationNo,
                            Mfr = plc.mfr,
                            MinStationNo = plc.minStationNo,
                            Name = plc.name,
                            PlcResponseTimeout = plc.comPortParams.plcResponseTimeout,
                            ProtocolInterval = plc.comPortParams.protocolInterval,
                            ProtocolTimeout1 = plc.comPortParams.protocolTimeout1,
                            ProtocolTimeout2 = plc.comPortParams.protocolTimeout2,
                            SupportedPlcs = ((JArray)plc.supportedPlcs).ToObject<IList<string>>(),
                            Int16Order = plc.byteOrders.u16,
                            Int32Order = plc.byteOrders.u32,
                            FloatOrder = plc.byteOrders.@float
                        };
                        plcEntity.ComPortPlcs.Add(comPortPlc);
                    }
                }
            }
            // The cache is overwritten even when the lists are empty, so readers of PlcEntityCache
            // see exactly the last successful response.
            _fBoxCacheManager.PlcEntityCache = plcEntity;
            return plcEntity;
        }
    }
}
