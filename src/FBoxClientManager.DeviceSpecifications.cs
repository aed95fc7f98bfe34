/*
 * Fetches the box's device specification list from the main box server and turns the untyped JSON
 * reply into DeviceSpecification objects, each carrying its serial port settings and its
 * RegisterInfo list. The request goes through _mainBoxServerAccessor, using
 * _boxProcessHelper.GetBoxDeviceSpecList with a null argument. Fields are read by their JSON names
 * through dynamic binding.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ObbeNia.Contract;
using ObbeNia.NetHttp;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        public async Task<IList<DeviceSpecification>> GetDeviceSpecifications()
        {
            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetBoxDeviceSpecList, null).ConfigureAwait(false);
            // A non-success status throws here, so callers get an exception for server errors
            // rather than a null result.
            response.EnsureSuccessStatusCode();

            var resultFromBox = await response.Content.ReadAsAsync<dynamic>().ConfigureAwait(false);
            // A null body returns null, while an empty JSON array falls through and returns an
            // empty list; callers must handle both.
            if (resultFromBox == null)
            {
                return null;
            }

            var result = new List<DeviceSpecification>();
            // Assignments from dynamic members bind at runtime, so a JSON value whose type does
            // not convert to the target property fails only when it is read.
            foreach (dynamic deviceInfo in resultFromBox)
            {
                var deviceSpec = new DeviceSpecification
                {
                    Id = deviceInfo.id,
                    Name = deviceInfo.name,
                    DefaultStationNo = deviceInfo.defaultStationNo,
                    MinStationNo = deviceInfo.minStationNo,
                    MaxStationNo = deviceInfo.maxStationNo,
                    SerialPortSettings = new SerialPortSettings
                    {
                        BaudRate = deviceInfo.comPortParams.baudRate,
                        DataBits = deviceInfo.comPortParams.dataBits,
                        Parity = deviceInfo.comPortParams.parity,
                        StopBits = deviceInfo.comPortParams.stopBits,
                    },
                    Registers = new List<RegisterInfo>()
                };

                // Registers was set to an empty list in the initializer above, so this loop can
                // add to it; a device with an empty regs array keeps that empty list.
                foreach (var reg in deviceInfo.regs)
                {
                    var register = new RegisterInfo
                    {
                        Id = reg.id,
                        Name = reg.name,
                        IoWidth = reg.ioWidth,
                        MainAddressWidth = reg.mainAddrWidth,
                        MinMainAddress = reg.minMainAddr,
                        MaxMainAddress = reg.maxMainAddr,
                        MainAddressType = (AddressRadixType)reg.mainAddrType,
                        SubAddressType = (AddressRadixType)reg.subAddrType,
                        IsBigEndian = reg.isBigEndian,
                        SubAddressLength = reg.subAddrLen,
                        SubIndexType = reg.subIndexType,
                        MinSubIndex = reg.minSubIndex,
                        MaxSubIndex = reg.maxSubIndex
                    };

                    deviceSpec.Registers.Add(register);
                }

                result.Add(deviceSpec);
            }

            // Devices keep the order in which the server listed them.
            return result;
        }
    }
}
