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
            // Asks the gateway server for the configured controllers and reads the reply as a
            // dynamic JSON value, so every field below is bound only when it is used.
            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetPlcs, null);
            // A non-success status throws here, so the cache is never touched on a failed call.
            response.EnsureSuccessStatusCode();
            dynamic plcsResp = await response.Content.ReadAsAsync<dynamic>().ConfigureAwait(false);
            var plcEntity = new PlcEntity();
            // A null body is not an error: an empty PlcEntity is still cached and returned.
            if (plcsResp!= null)
            {
                // Each element is sorted by connType: 1 goes to EthernetPlcs, 0 goes to
                // ComPortPlcs, and any other value is skipped without a warning.
                foreach (var obj in plcsResp)
                {
                    // Network entries read their settings from ethParams. A missing ethParams or
                    // byteOrders object makes the dynamic member access throw, which stops the
                    // whole read.
                    if (obj.connType == 1)
                    {
                        // supportedPlcs must be a JSON array, or the JArray cast throws. Numeric
                        // codes are cast straight to PlcType with no range check.
                        var ethernetPlc = new EthernetPlc()
                        {
                            IP = obj.ethParams.ip,
                            PlcType = (PlcType)obj.@class,
                            Port = obj.ethParams.port,
                            AssembleIntervalBitReg = obj.ethParams.assembleIntervalBitReg,
                            AssembleIntervalWordReg = obj.ethParams.assembleIntervalWordReg,
                            BroadcastNo = obj.broadcastNo,
                            DefaultStationNo = obj.defaultStationNo,
                            DriverFileMd5 = obj.driverFileMd5,
                            Id = obj.id,
                            MaxPacketsBitReg = obj.ethParams.maxPacketsBitReg,
                            MaxPacketsWordReg = obj.ethParams.maxPacketsWordReg,
                            MaxStationNo = obj.maxStationNo,
                            Mfr = obj.mfr,
                            MinStationNo = obj.minStationNo,
                            Name = obj.name,
                            PlcResponseTimeout = obj.ethParams.plcResponseTimeout,
                            ProtocolInterval = obj.ethParams.protocolInterval,
                            ProtocolTimeout1 = obj.ethParams.protocolTimeout1,
                            ProtocolTimeout2 = obj.ethParams.protocolTimeout2,
                            SupportedPlcs = ((JArray)obj.supportedPlcs).ToObject<IList<string>>(),
                            Int16Order = obj.byteOrders.u16,
                            Int32Order = obj.byteOrders.u32,
                            FloatOrder = obj.byteOrders.@float
                        };
                        plcEntity.EthernetPlcs.Add(ethernetPlc);
                        // Skips the serial-port test for an entry that is already stored.
                        continue;
                    }
                    if (obj.connType == 0)
                    {
                        // Serial-port entries read the same fields from comPortParams. parity and
                        // workingMode are cast to enums without any validation.
                        var comPortPlc = new ComPortPlc()
                        {
                            BaudRate = obj.comPortParams.baudRate,
                            StopBits = obj.comPortParams.stopBits,
                            PlcType = (PlcType)obj.@class,
                            Parity = (ParityType)obj.comPortParams.parity,
                            DataBits = obj.comPortParams.dataBits,
                            WorkingModel = (WorkModel)obj.comPortParams.workingMode,
                            AssembleIntervalBitReg = obj.comPortParams.assembleIntervalBitReg,
                            AssembleIntervalWordReg = obj.comPortParams.assembleIntervalWordReg,
                            BroadcastNo = obj.broadcastNo,
                            DefaultStationNo = obj.defaultStationNo,
                            DriverFileMd5 = obj.driverFileMd5,
                            Id = obj.id,
                            MaxPacketsBitReg = obj.comPortParams.maxPacketsBitReg,
                            MaxPacketsWordReg = obj.comPortParams.maxPacketsWordReg,
                            MaxStationNo = obj.maxStationNo,
                            Mfr = obj.mfr,
                            MinStationNo = obj.minStationNo,
                            Name = obj.name,
                            PlcResponseTimeout = obj.comPortParams.plcResponseTimeout,
                            ProtocolInterval = obj.comPortParams.protocolInterval,
                            ProtocolTimeout1 = obj.comPortParams.protocolTimeout1,
                            ProtocolTimeout2 = obj.comPortParams.protocolTimeout2,
                            SupportedPlcs = ((JArray)obj.supportedPlcs).ToObject<IList<string>>(),
                            Int16Order = obj.byteOrders.u16,
                            Int32Order = obj.byteOrders.u32,
                            FloatOrder = obj.byteOrders.@float
                        };
                        plcEntity.ComPortPlcs.Add(comPortPlc);
                    }
                }
            }
            // The cache is replaced as a whole on every successful call, so controllers removed on
            // the gateway also drop out of it.
            _fBoxCacheManager.PlcEntityCache = plcEntity;
            return plcEntity;
        }
    }
}
