/*
 * Fetches one data monitor group for a box from its API server and maps the loosely typed JSON
 * reply into a DataMonitorGroup with its definitions. The cached box entity supplies the API url
 * and current session id, and the accessor for that url makes the call. Status 425 becomes a
 * BoxException, and other failure statuses throw through EnsureSuccessStatusCode.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ObbeNia.Contract;

namespace ObbeNia
{
  public partial class FBoxClientManager : IFBoxClientManager, IDisposable
  {
    public async Task<DataMonitorGroup> GetDataMonitorGroup(GetDMonitorGroupArgs args)
    {
      if (args == null)
      {
        throw new ArgumentNullException("args");
      }
      // The entity must be loaded first, because both the accessor lookup and the session id come
      // from it.
      FBoxEntityCache entityCache = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
      BoxServerAccessor accessor = GetBoxServerAccessor(entityCache.ApiUrl);
      if (accessor == null)
      {
        throw new ArgumentNullException("accessor");
      }
      HttpResponseMessage response = await accessor.CallServer(_boxProcessHelper.GetDMonGroup, args, entityCache.CurrentSessionId).ConfigureAwait(false);
      // Checked before EnsureSuccessStatusCode so that status surfaces as a BoxException carrying
      // the box number instead of a generic HTTP error.
      if (response.StatusCode == (HttpStatusCode)425)
      {
        throw new BoxException(args.BoxNo, "Box is offine");
      }
      response.EnsureSuccessStatusCode();
      // Read as dynamic, so members are bound at runtime. A missing member or a value that cannot
      // convert to the target property type throws during mapping.
      dynamic group = await response.Content.ReadAsAsync<object>().ConfigureAwait(false);
      // A null body yields null rather than an empty group.
      if (group == null)
      {
        return null;
      }
      DataMonitorGroup result = new DataMonitorGroup();
      result.Uid = group.uid;
      result.GroupName = group.name;
      IList<DataMonitorDefinition> list = new List<DataMonitorDefinition>();
      // dMonEntries must be present and enumerable. An empty array gives a group with no
      // definitions.
      foreach (dynamic item in group.dMonEntries)
      {
        DataMonitorDefinition dataMonitorDefinition = new DataMonitorDefinition();
        dataMonitorDefinition.Description = item.desc;
        dataMonitorDefinition.DataType = item.dataType;
        dataMonitorDefinition.FractionalDigits = item.fracDigits;
        dataMonitorDefinition.IntegralDigits = item.intDigits;
        // Address, register, station, server, port and connection fields sit in the nested src
        // object; a missing src makes the access throw, so each entry must carry it.
        dataMonitorDefinition.MainAddress = item.src.mainAddr;
        dataMonitorDefinition.Name = item.name;
        dataMonitorDefinition.Privilege = item.privilege;
        dataMonitorDefinition.RegisterId = item.src.regId;
        dataMonitorDefinition.RegisterWidth = item.src.regWidth;
        dataMonitorDefinition.SubAddress = item.src.subAddr;
        dataMonitorDefinition.SubIndex = item.src.subIndex;
        dataMonitorDefinition.Uid = item.uid;
        dataMonitorDefinition.UpdateInterval = item.updateInterval;
        dataMonitorDefinition.ZeroPaddingLeft = item.padLeft;
        dataMonitorDefinition.ZeroPaddingRight = item.padRight;
        dataMonitorDefinition.ServerId = item.src.serverId;
        dataMonitorDefinition.PortNo = item.src.portNo;
        dataMonitorDefinition.StationNo = item.src.stationNo;
        dataMonitorDefinition.DeviceId = item.src.deviceId;
        dataMonitorDefinition.IP = item.src.ip;
        dataMonitorDefinition.Port = item.src.port;
        dataMonitorDefinition.Unit = item.unit;
        list.Add(dataMonitorDefinition);
      }
      // Definitions keep the order of entries in the reply.
      result.DataMonitorDefinitions = list;
      return result;
    }
  }
}
