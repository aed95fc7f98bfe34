/*
 * Lists the devices attached to one box. It finds the box entity in the cache or by lookup, then
 * calls that box's API server with the entity's current session id. Each element of the dynamic
 * reply body becomes a BoxDeviceInfo.
 */
using ObbeNia.Contract;
using ObbeNia.NetHttp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        public async Task<IList<BoxDeviceInfo>> GetBoxDeviceList(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            IList<BoxDeviceInfo> boxDeviceList = new List<BoxDeviceInfo>();

            // The cache is tried first, and GetBoxEntity is awaited only when the cache returns
            // null.
            var fBoxEntity = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ?? await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            if (fBoxEntity == null)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            var accessor = this.GetBoxServerAccessor(fBoxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            var httpResponse = await accessor.CallServer(_boxProcessHelper.GetBoxDevice, null, fBoxEntity.CurrentSessionId).ConfigureAwait(false);
            // Status 425 is reported as the box being offline, before the generic success check
            // turns other failures into exceptions.
            if (httpResponse.StatusCode == (HttpStatusCode)425)
            {
                // オフライン
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            httpResponse.EnsureSuccessStatusCode();

            var boxDevices = await httpResponse.Content.ReadAsAsync<dynamic>().ConfigureAwait(false);
            // A null body yields null rather than an empty list, so callers must handle both.
            if (boxDevices == null)
            {
                return null;
            }

            foreach (var boxDevice in boxDevices)
            {
                // Fields are bound dynamically from camelCase keys of each reply element.
                var boxDeviceInfo = new BoxDeviceInfo
                {
                    DeviceName = boxDevice.deviceName,
                    ServerId = boxDevice.serverId,
                    PortNo = boxDevice.portNo,
                    DeviceId = boxDevice.deviceId,
                    IP = boxDevice.ip,
                    Port = boxDevice.port,
                };
                boxDeviceList.Add(boxDeviceInfo);
            }

            return boxDeviceList;
        }
    }
}
