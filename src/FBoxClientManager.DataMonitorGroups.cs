/*
 * Fetches the monitoring group list for one box from its server and maps the JSON reply into
 * DataMonitorGroup objects. The box number is resolved to a box entity first, whose ApiUrl picks
 * the server accessor and whose BoxUid is sent with the request. The reply's groups and their
 * entries are copied field by field into groups that each hold a list of DataMonitorDefinition.
 */
using System;
using Microsoft.Extensions.Logging;
using ObbeNia.Contract;
using Microsoft.AspNet.SignalR.Client;
using IdentityModel.Client;
using ObbeNia.NetHttp;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Net;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        public async Task<IList<DataMonitorGroup>> GetDataMonitorGroups(GetDMonitorGroupsArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // The box lookup must finish first, since both the accessor choice and the request's
            // box id come from it.
            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException("accessor");

            var msg = await accessor.CallServer(_boxProcessHelper.GetDMonGroupList, box.BoxUid).ConfigureAwait(false);
            // Status 425 is treated as the box being offline and raised as BoxException carrying
            // the box number; any other non-success status throws from EnsureSuccessStatusCode.
            if (msg.StatusCode == (HttpStatusCode)425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            msg.EnsureSuccessStatusCode();

            // The body is read as dynamic JSON, so the field names below are bound only at run
            // time.
            var result = await msg.Content.ReadAsAsync<dynamic>().ConfigureAwait(false);
            // A null body yields null rather than an empty list, so callers must handle both.
            if (result == null)
                return null;

            var groups = new List<DataMonitorGroup>();
            // Each element is one group with a dMonEntries array; an empty array gives a group
            // with an empty definition list.
            foreach (var element in result)
            {
                var group = new DataMonitorGroup
                {
                    Uid = (long)element.uid, GroupName = (string)element.name
                };

                IList<DataMonitorDefinition> definitions = new List<DataMonitorDefinition>();
                foreach (var ele in element.dMonEntries)
                {
                    // Addressing fields come from the nested src object; casts convert at run
                    // time, so a missing numeric or boolean field throws instead of defaulting.
                    var def = new DataMonitorDefinition
                    {
                        Description = (string)ele.desc,
                        DataType = (DataType)ele.dataType,
                        FractionalDigits = (int)ele.fracDigits,
                        IntegralDigits = (int)ele.intDigits,
                        MainAddress = (int)ele.src.mainAddr,
                        Name = (string)ele.name,
                        Privilege = (PrivilegeType)ele.privilege,
                        RegisterId = (int)ele.src.regId,
                        RegisterWidth = (DataWidth)ele.src.regWidth,
                        SubAddress = (int)ele.src.subAddr,
                        SubIndex = (int)ele.src.subIndex,
                        Uid = (long)ele.uid,
                        UpdateInterval = (int)ele.updateInterval,
                        ZeroPaddingLeft = (bool)ele.padLeft,
                        ZeroPaddingRight = (bool)ele.padRight,
                        ServerId = (int)ele.src.serverId,
                        PortNo = (int)ele.src.portNo,
                        StationNo = (int)ele.src.stationNo,
                        DeviceId = (int)ele.src.deviceId,
                        IP = (string)ele.src.ip,
                        Port = (int)ele.src.port,
                        Unit = (string)ele.unit
                    };
                    definitions.Add(def);
                }
                group.DataMonitorDefinitions = definitions;
                groups.Add(group);
            }
            return groups;
        }


    }
}
