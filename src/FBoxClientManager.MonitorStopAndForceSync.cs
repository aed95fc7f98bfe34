/*
 * Sends two commands for one box to that box's API server: stopping data monitor entries selected
 * by grouped name, and forcing a data sync. Each method loads the box's cached entity by box
 * number, gets an accessor for the entity's API URL, and calls the server with the entity's
 * current session id, throwing when the reply status is not a success.
 */
using ObbeNia.Contract;
using Microsoft.AspNet.SignalR.Client;
using Nito.AsyncEx;
using Newtonsoft.Json;
using NodaTime;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        public async Task StopDataMonitorPointsByGroupedName(DataMonitorPointsByGroupedNameArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));

            var cache = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(cache.ApiUrl);

            if (accessor == null) throw new ArgumentNullException(nameof(accessor));

            var callResult = await accessor.CallServer(_boxProcessHelper.StopSomeDataMonitorEntriesByGroupedName, args, cache.CurrentSessionId).ConfigureAwait(false);

            // Status 425 is checked before EnsureSuccessStatusCode so that it surfaces as a
            // BoxException naming this box rather than as an HttpRequestException.
            if (callResult.StatusCode == (HttpStatusCode)425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            callResult.EnsureSuccessStatusCode();
        }

        public async Task ForceSyncData(BoxArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));

            var commServerUrl = await GetCommServerUrl();

            var commServerAccessors = new Dictionary<string, BoxServerAccessor>();
            // The dictionary is created empty just above, so this lookup never succeeds and
            // ProcessBoxServiceAccess runs on every call.
            if (!commServerAccessors.TryGetValue(commServerUrl, out var commServerAccessor))
            {
                ProcessBoxServiceAccess(commServerUrl);
            }

            var cache = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var boxServerAccessor = GetBoxServerAccessor(cache.ApiUrl);

            if (boxServerAccessor == null) throw new ArgumentNullException("accessor");

            var callResult = await boxServerAccessor.CallServer(_boxProcessHelper.ForceSyncData, cache.BoxUid, cache.CurrentSessionId).ConfigureAwait(false);

            callResult.EnsureSuccessStatusCode();
        }
    }
}
