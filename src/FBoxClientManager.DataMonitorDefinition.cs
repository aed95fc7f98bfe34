/*
 * Fetches one data monitor definition from the server that hosts a box and maps the JSON reply
 * onto a DataMonitorDefinition. GetBoxEntity runs first because both the server accessor, chosen
 * from the box's API URL, and the session id sent with the call come from its result.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;
using ObbeNia.Contract;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Nito.AsyncEx;
using Nito.AsyncEx.Synchronous;
using IdentityModel.Client;
using ObbeNia.NetHttp;
using NodaTime;
using NodaTime.TimeZones;
using Microsoft.AspNet.SignalR.Client;
using System.Reactive.Linq;
using Microsoft.AspNet.SignalR.Client.Transports;
using System.Net.NetworkInformation;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager
    {
        /// <summary>
        /// 데이터 모니터 정의 얻기
        /// </summary>
        public async Task<DataMonitorDefinition> GetDataMonitorDefiniton(GetDataMonitorDefArgs args)
        {
            if (args == null)
                throw new ArgumentNullException("args");

            var boxEntity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException("accessor");

            // The unchanged args go to the helper's lookup by uid under the box's current session
            // id.
            var res = await accessor.CallServer(_boxProcessHelper.GetDMonDefByUid, args, boxEntity.CurrentSessionId).ConfigureAwait(false);

            // Box offline
            if (res.StatusCode == (HttpStatusCode)425)
                throw new BoxException(args.BoxNo, "Box is offine");

            // Status 425 is handled above so it becomes a BoxException naming the box; any other
            // non-success status throws here.
            res.EnsureSuccessStatusCode();

            // Each field read below is bound at runtime, not compile time.
            dynamic dmonDef = await res.Content.ReadAsAsync<dynamic>().ConfigureAwait(false);
            // A JSON null body gives a null result rather than an empty definition.
            if (dmonDef == null)
                return null;

            // The register, address, server, port, station, device and IP fields come from the
            // nested src object; all other fields are top-level.
            return new DataMonitorDefinition
            {
                Description = dmonDef.desc,
                DataType = dmonDef.dataType,
                FractionalDigits = dmonDef.fracDigits,
                IntegralDigits = dmonDef.intDigits,
                MainAddress = dmonDef.src.mainAddr,
                Name = dmonDef.name,
                Privilege = dmonDef.privilege,
                RegisterId = dmonDef.src.regId,
                RegisterWidth = dmonDef.src.regWidth,
                SubAddress = dmonDef.src.subAddr,
                SubIndex = dmonDef.src.subIndex,
                Uid = dmonDef.uid,
                UpdateInterval = dmonDef.updateInterval,
                ZeroPaddingLeft = dmonDef.padLeft,
                ZeroPaddingRight = dmonDef.padRight,
                ServerId = dmonDef.src.serverId,
                PortNo = dmonDef.src.portNo,
                StationNo = dmonDef.src.stationNo,
                DeviceId = dmonDef.src.deviceId,
                IP = dmonDef.src.ip,
                Port = dmonDef.src.port,
                DMonGroupUid = dmonDef.dMonGroupUid,
                Unit = dmonDef.unit
            };
        }
    }
}
