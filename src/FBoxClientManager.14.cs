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
    /// <summary>
    /// Fetches one data-monitor group for the box in args and maps it and every entry into contract
    /// objects.
    /// </summary>
    public async Task<DataMonitorGroup> GetDataMonitorGroup(GetDMonitorGroupArgs args)
    {
      if (object.ReferenceEquals(args, null))
      {
        throw new ArgumentNullException("args");
      }
      // Resolves the box's server address and session; the accessor is chosen per server URL.
      FBoxEntityCache entityCache = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
      BoxServerAccessor accessor = GetBoxServerAccessor(entityCache.ApiUrl);
      if (object.ReferenceEquals(accessor, null))
      {
        throw new ArgumentNullException("accessor");
      }
      // The current session id of the cached entity is sent with the call, so the entity lookup
      // must come first.
      HttpResponseMessage response = await accessor.CallServer(new Func<FakeHttpClient, object, FakeHttpResponseMessage>(_boxProcessHelper.GetDMonGroup), args, new int?(entityCache.CurrentSessionId)).ConfigureAwait(false);
      // Status 425 is the server's signal that the box is offline; it is checked before
      // EnsureSuccessStatusCode so the caller gets a BoxException carrying the box number rather
      // than a generic HttpRequestException.
      if (response.StatusCode == ((HttpStatusCode)425))
      {
        throw new BoxException(args.BoxNo, "Box is offine");
      }
      response.EnsureSuccessStatusCode();
      object group = await HttpContentExtensions.ReadAsAsync<object>(response.Content).ConfigureAwait(false);
      // A JSON null body yields a null group, and the method returns null instead of an empty
      // group; callers must handle both.
      if ((dynamic)group == null)
      {
        return null;
      }
      DataMonitorGroup result = new DataMonitorGroup();
      DataMonitorGroup uidTarget = result;
      uidTarget.Uid = ((dynamic)group).uid;
      DataMonitorGroup nameTarget = result;
      nameTarget.GroupName = ((dynamic)group).name;
      IList<DataMonitorDefinition> list = new List<DataMonitorDefinition>();
      // Each entry is read through dynamic binding, so a missing or null dMonEntries, or a JSON
      // value that cannot convert to the target property type, fails at run time with a binder
      // exception rather than at compile time.
      foreach (object item in ((dynamic)group).dMonEntries)
      {
        DataMonitorDefinition dataMonitorDefinition = new DataMonitorDefinition();
        DataMonitorDefinition descriptionTarget = dataMonitorDefinition;
        descriptionTarget.Description = ((dynamic)item).desc;
        DataMonitorDefinition dataTypeTarget = dataMonitorDefinition;
        dataTypeTarget.DataType = ((dynamic)item).dataType;
        DataMonitorDefinition fractionalDigitsTarget = dataMonitorDefinition;
        fractionalDigitsTarget.FractionalDigits = ((dynamic)item).fracDigits;
        DataMonitorDefinition integralDigitsTarget = dataMonitorDefinition;
        integralDigitsTarget.IntegralDigits = ((dynamic)item).intDigits;
        DataMonitorDefinition mainAddressTarget = dataMonitorDefinition;
        // Address, register, station, server, port and connection fields sit in the nested src
        // object; a missing src makes the access throw, so each entry must carry it.
        mainAddressTarget.MainAddress = ((dynamic)item).src.mainAddr;
        DataMonitorDefinition itemNameTarget = dataMonitorDefinition;
        itemNameTarget.Name = ((dynamic)item).name;
        DataMonitorDefinition privilegeTarget = dataMonitorDefinition;
        privilegeTarget.Privilege = ((dynamic)item).privilege;
        DataMonitorDefinition registerIdTarget = dataMonitorDefinition;
        registerIdTarget.RegisterId = ((dynamic)item).src.regId;
        DataMonitorDefinition registerWidthTarget = dataMonitorDefinition;
        registerWidthTarget.RegisterWidth = ((dynamic)item).src.regWidth;
        DataMonitorDefinition subAddressTarget = dataMonitorDefinition;
        subAddressTarget.SubAddress = ((dynamic)item).src.subAddr;
        DataMonitorDefinition subIndexTarget = dataMonitorDefinition;
        subIndexTarget.SubIndex = ((dynamic)item).src.subIndex;
        DataMonitorDefinition itemUidTarget = dataMonitorDefinition;
        itemUidTarget.Uid = ((dynamic)item).uid;
        DataMonitorDefinition updateIntervalTarget = dataMonitorDefinition;
        updateIntervalTarget.UpdateInterval = ((dynamic)item).updateInterval;
        DataMonitorDefinition paddingLeftTarget = dataMonitorDefinition;
        paddingLeftTarget.ZeroPaddingLeft = ((dynamic)item).padLeft;
        DataMonitorDefinition paddingRightTarget = dataMonitorDefinition;
        paddingRightTarget.ZeroPaddingRight = ((dynamic)item).padRight;
        DataMonitorDefinition serverIdTarget = dataMonitorDefinition;
        serverIdTarget.ServerId = ((dynamic)item).src.serverId;
        DataMonitorDefinition portNoTarget = dataMonitorDefinition;
        portNoTarget.PortNo = ((dynamic)item).src.portNo;
        DataMonitorDefinition stationNoTarget = dataMonitorDefinition;
        stationNoTarget.StationNo = ((dynamic)item).src.stationNo;
        DataMonitorDefinition deviceIdTarget = dataMonitorDefinition;
        deviceIdTarget.DeviceId = ((dynamic)item).src.deviceId;
        DataMonitorDefinition ipTarget = dataMonitorDefinition;
        ipTarget.IP = ((dynamic)item).src.ip;
        DataMonitorDefinition portTarget = dataMonitorDefinition;
        portTarget.Port = ((dynamic)item).src.port;
        DataMonitorDefinition unitTarget = dataMonitorDefinition;
        unitTarget.Unit = ((dynamic)item).unit;
        // Entries keep the order in which the server listed them; duplicates are not merged.
        list.Add(dataMonitorDefinition);
      }
      // The list is set only after every entry has mapped, so a failing entry aborts the whole
      // call with no partial group.
      result.DataMonitorDefinitions = list;
      return result;
    }
  }
}
