/*
 * Fetches monitored data values, triggers a box state sync and lists PLC devices for a box type,
 * all through HTTP calls to the box server. The two box-specific calls first load the cached box
 * entity for the box number. They then pick the server accessor for that entity's API URL and send
 * the entity's current session id. The device lookup uses the main server accessor and sends no
 * session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ObbeNia.Contract;
using ObbeNia.NetHttp;
#pragma warning disable 1591

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        public async Task<IList<DMonEntry>> GetDMonValue(GetDMonValueArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var cache = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(cache.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var response = await accessor.CallServer(_boxProcessHelper.GetDMonValueV2, args, cache.CurrentSessionId).ConfigureAwait(false);
            // A 400 reply has its error code read by ResponseMessageErrorCode and parsed into
            // ErrorCode. It is rethrown as a BoxException carrying the box number and the code's
            // description. This happens before EnsureSuccessStatusCode, which would otherwise
            // throw its own exception for the status.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(response).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }

            response.EnsureSuccessStatusCode();
            await response.Content.ReadAsStringAsync();

            var entries = await response.Content.ReadAsAsync<IList<DMonEntry>>().ConfigureAwait(false);
            // Each non-null entry gets its BoxNo filled in from its BoxId through GetBoxNo. Null
            // entries stay in the returned list unchanged.
            foreach (var entry in entries)
            {
                if (entry != null)
                {
                    entry.BoxNo = GetBoxNo(entry.BoxId);
                }
            }

            return entries;
        }

        public async Task SyncBoxState(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var cache = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(cache.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The sync call sends an empty string as its payload and reads no content. Any
            // non-success status is raised by EnsureSuccessStatusCode.
            var response = await accessor.CallServer(_boxProcessHelper.BoxSyncBoxState, "", cache.CurrentSessionId).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
        }

        public async Task<IList<PlcDevice>> GetDevicePlcByBoxType(BoxTypes boxType)
        {
            // The box type is sent as its integer enum value.
            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetDevicePlcByBoxType, (int)boxType).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<IList<PlcDevice>>().ConfigureAwait(false);
        }
    }
}
