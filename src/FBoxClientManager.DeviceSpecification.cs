/*
 * Fetches a device's specification from the main box server by device id and turns the dynamic
 * JSON reply into a DeviceSpecification with serial port settings and a register list. Only
 * registers whose IO width fits within the width of the requested data type are kept. A
 * non-success HTTP status throws before any parsing.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using ObbeNia.Contract;
using ObbeNia.NetHttp;
using Nito.AsyncEx;
using static System.Net.WebRequestMethods;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        public async Task<DeviceSpecification> GetDeviceSpecification(GetDeviceSpecificationArgs args)
        {
            var deviceInfo = new DeviceSpecification();
            HttpResponseMessage result = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetBoxDeviceSpecByDeviceId, args.DeviceId).ConfigureAwait(false);
            
            // Throws on a non-success status, so the null check below only covers a reply body
            // that parses to null.
            result.EnsureSuccessStatusCode();
            dynamic device = await result.Content.ReadAsAsync<dynamic>().ConfigureAwait(false);

            if (device == null)
            {
                // A null body yields null rather than an empty specification, so callers must
                // handle both.
                return null;
            }

            deviceInfo.Id = device.id;
            deviceInfo.Name = device.name;
            deviceInfo.DefaultStationNo = device.defaultStationNo;
            deviceInfo.MinStationNo = device.minStationNo;
            deviceInfo.MaxStationNo = device.maxStationNo;

            deviceInfo.SerialPortSettings = new SerialPortSettings
            {
                BaudRate = device.comPortParams.baudRate,
                DataBits = device.comPortParams.dataBits,
                Parity = device.comPortParams.parity,
                StopBits = device.comPortParams.stopBits
            };

            deviceInfo.Registers = new List<RegisterInfo>();

            // Each register is read from the dynamic `regs` member; a missing member fails at
            // runtime rather than at compile time.
            foreach (var register in device.regs)
            {
                var registerInfo = new RegisterInfo
                {
                    Id = register.id,
                    Name = register.name,
                    IoWidth = register.ioWidth,
                    MainAddressWidth = register.mainAddrWidth,
                    MinMainAddress = register.minMainAddr,
                    MaxMainAddress = register.maxMainAddr,
                    MainAddressType = (AddressRadixType)register.mainAddrType,
                    SubAddressType = (AddressRadixType)register.subAddrType,
                    IsBigEndian = register.isBigEndian,
                    SubAddressLength = register.subAddrLen,
                    SubIndexType = register.subIndexType,
                    MinSubIndex = register.minSubIndex,
                    MaxSubIndex = register.maxSubIndex
                };

                var registerWidth = (int)registerInfo.IoWidth;
                // The data type width does not change between registers, so each pass gets the
                // same value.
                var dataTypeBitWidth = _dataTypeHelper.GetDataTypeWidth(args.DataType);

                // The two widths are compared as plain numbers: for example, a data type width of
                // 16 against a register width of 32 skips that register.
                if (dataTypeBitWidth >= registerWidth)
                {
                    // A byte_ignored register is kept only when the data type width is zero.
                    if (dataTypeBitWidth == 0 || registerInfo.IoWidth != DataWidth.byte_ignored)
                    {
                        deviceInfo.Registers.Add(registerInfo);
                    }
                }
            }

            // Registers may be empty when no register passes the width filter.
            return deviceInfo;
        }
    }

}
