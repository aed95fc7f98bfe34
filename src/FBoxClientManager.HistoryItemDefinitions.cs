/*
 * Retrieves a box's history item definitions from the box's own server and turns them into typed
 * objects. It resolves the box entity from its number, picks the server accessor for the box's API
 * URL, and posts the box UID together with the box's current session ID. The JSON reply is read as
 * a dynamic tree, and each element becomes a HistoryItemDefinition whose source fields come from
 * the nested "src" object.
 */
using ObbeNia.Contract;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ObbeNia.NetHttp;
using Newtonsoft.Json;
using DefaultHubProxy = Microsoft.AspNet.SignalR.Client.Hubs.HubProxy;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        public async Task<IList<HistoryItemDefinition>> GetHistoryItemDefinitions(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // The box entity supplies all three values the call needs: ApiUrl, BoxUid and
            // CurrentSessionId.
            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            // With no accessor for the box's API URL, the method throws before any request is
            // sent.
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            var response = await accessor.CallServer(_boxProcessHelper.GetHistoryItems, new { boxUid = box.BoxUid }, box.CurrentSessionId)
                .ConfigureAwait(false);
            // A non-success status throws HttpRequestException here, so the body is never parsed.
            response.EnsureSuccessStatusCode();

            dynamic historyItems = await response.Content.ReadAsAsync<dynamic>().ConfigureAwait(false);

            // A JSON null body returns null rather than an empty list, so callers must handle
            // both.
            if (historyItems == null)
            {
                return null;
            }
            IList<HistoryItemDefinition> result = new List<HistoryItemDefinition>();
            // The body is expected to be a JSON array; each element must carry a "src" object
            // because every item reads several fields from it.
            foreach (dynamic historyItem in historyItems)
            {
                // The "ctrl" object is read only when hasCtrl is true, so it may be absent
                // otherwise and HDataControl stays null. Its ctrlType value is stored as Status.
                result.Add(new HistoryItemDefinition()
                {
                    Uid = historyItem.uid,
                    DataType = historyItem.dataType,
                    Description = historyItem.desc,
                    Name = historyItem.name,
                    RecordingPeriod = historyItem.period,
                    IntegralDigits = historyItem.intDigits,
                    FractionalDigits = historyItem.fracDigits,
                    DeviceId = historyItem.src.deviceId,
                    MainAddress = historyItem.src.mainAddr,
                    SubIndex = historyItem.src.subIndex,
                    SubAddress = historyItem.src.subAddr,
                    StationNo = historyItem.src.stationNo,
                    RegisterId = historyItem.src.regId,
                    RegisterWidth = historyItem.src.regWidth,
                    IsControl = historyItem.hasCtrl,
                    IP = historyItem.src.ip,
                    Port = historyItem.src.port,
                    PortNo = historyItem.src.portNo,
                    ServerId = historyItem.src.serverId,
                    HDataControl = historyItem.hasCtrl == true
                        ? new HControl()
                        {
                            ServerId = historyItem.ctrl.serverId,
                            Port = historyItem.ctrl.port,
                            DeviceId = historyItem.ctrl.deviceId,
                            MainAddress = historyItem.ctrl.mainAddr,
                            RegisterId = historyItem.ctrl.regId,
                            RegisterWidth = historyItem.ctrl.regWidth,
                            StationNo = historyItem.ctrl.stationNo,
                            Status = historyItem.ctrl.ctrlType,
                            SubIndex = historyItem.ctrl.subIndex,
                            SubAddress = historyItem.ctrl.subAddr,
                            DataType = historyItem.ctrl.dataType,
                            Ip = historyItem.ctrl.ip,
                            PortNo = historyItem.ctrl.portNo
                        }
                        : null
                });
            }

            // The list keeps the server's element order.
            return result;
        }
    }
}
