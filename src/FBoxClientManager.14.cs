namespace ObbeNia
{
  public partial class FBoxClientManager : ObbeNia.Contract.IFBoxClientManager, System.IDisposable
  {
    /// <summary>
    /// Fetches one data-monitor group for the box in args and maps it and every entry into contract
    /// objects.
    /// </summary>
    public async System.Threading.Tasks.Task<ObbeNia.Contract.DataMonitorGroup> GetDataMonitorGroup(ObbeNia.Contract.GetDMonitorGroupArgs args)
    {
      if (object.ReferenceEquals(args, null))
      {
        throw new System.ArgumentNullException("args");
      }
      // Resolves the box's server address and session; the accessor is chosen per server URL.
      ObbeNia.FBoxEntityCache entityCache = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
      ObbeNia.BoxServerAccessor accessor = GetBoxServerAccessor(entityCache.ApiUrl);
      if (object.ReferenceEquals(accessor, null))
      {
        throw new System.ArgumentNullException("accessor");
      }
      // The current session id of the cached entity is sent with the call, so the entity lookup
      // must come first.
      System.Net.Http.HttpResponseMessage response = await accessor.CallServer(new System.Func<ObbeNia.FakeHttpClient, object, ObbeNia.FakeHttpResponseMessage>(_boxProcessHelper.GetDMonGroup), args, new int?(entityCache.CurrentSessionId)).ConfigureAwait(false);
      // Status 425 is the server's signal that the box is offline; it is checked before
      // EnsureSuccessStatusCode so the caller gets a BoxException carrying the box number rather
      // than a generic HttpRequestException.
      if (response.StatusCode == ((System.Net.HttpStatusCode)425))
      {
        throw new ObbeNia.BoxException(args.BoxNo, "Box is offine");
      }
      response.EnsureSuccessStatusCode();
      object group = await System.Net.Http.HttpContentExtensions.ReadAsAsync<object>(response.Content).ConfigureAwait(false);
      // A JSON null body yields a null group, and the method returns null instead of an empty
      // group; callers must handle both.
      if ((dynamic)group == null)
      {
        return null;
      }
      ObbeNia.Contract.DataMonitorGroup result = new ObbeNia.Contract.DataMonitorGroup();
      ObbeNia.Contract.DataMonitorGroup uidTarget = result;
      uidTarget.Uid = ((dynamic)group).uid;
      ObbeNia.Contract.DataMonitorGroup nameTarget = result;
      nameTarget.GroupName = ((dynamic)group).name;
      System.Collections.Generic.IList<ObbeNia.Contract.DataMonitorDefinition> list = new System.Collections.Generic.List<ObbeNia.Contract.DataMonitorDefinition>();
      // Each entry is read through dynamic binding, so a missing or null dMonEntries, or a JSON
      // value that cannot convert to the target property type, fails at run time with a binder
      // exception rather than at compile time.
      foreach (object item in ((dynamic)group).dMonEntries)
      {
        ObbeNia.Contract.DataMonitorDefinition dataMonitorDefinition = new ObbeNia.Contract.DataMonitorDefinition();
        ObbeNia.Contract.DataMonitorDefinition descriptionTarget = dataMonitorDefinition;
        descriptionTarget.Description = ((dynamic)item).desc;
        ObbeNia.Contract.DataMonitorDefinition dataTypeTarget = dataMonitorDefinition;
        dataTypeTarget.DataType = ((dynamic)item).dataType;
        ObbeNia.Contract.DataMonitorDefinition fractionalDigitsTarget = dataMonitorDefinition;
        fractionalDigitsTarget.FractionalDigits = ((dynamic)item).fracDigits;
        ObbeNia.Contract.DataMonitorDefinition integralDigitsTarget = dataMonitorDefinition;
        integralDigitsTarget.IntegralDigits = ((dynamic)item).intDigits;
        ObbeNia.Contract.DataMonitorDefinition mainAddressTarget = dataMonitorDefinition;
        // Address, register, station, server, port and connection fields sit in the nested src
        // object; a missing src makes the access throw, so each entry must carry it.
        mainAddressTarget.MainAddress = ((dynamic)item).src.mainAddr;
        ObbeNia.Contract.DataMonitorDefinition itemNameTarget = dataMonitorDefinition;
        itemNameTarget.Name = ((dynamic)item).name;
        ObbeNia.Contract.DataMonitorDefinition privilegeTarget = dataMonitorDefinition;
        privilegeTarget.Privilege = ((dynamic)item).privilege;
        ObbeNia.Contract.DataMonitorDefinition registerIdTarget = dataMonitorDefinition;
        registerIdTarget.RegisterId = ((dynamic)item).src.regId;
        ObbeNia.Contract.DataMonitorDefinition registerWidthTarget = dataMonitorDefinition;
        registerWidthTarget.RegisterWidth = ((dynamic)item).src.regWidth;
        ObbeNia.Contract.DataMonitorDefinition subAddressTarget = dataMonitorDefinition;
        subAddressTarget.SubAddress = ((dynamic)item).src.subAddr;
        ObbeNia.Contract.DataMonitorDefinition subIndexTarget = dataMonitorDefinition;
        subIndexTarget.SubIndex = ((dynamic)item).src.subIndex;
        ObbeNia.Contract.DataMonitorDefinition itemUidTarget = dataMonitorDefinition;
        itemUidTarget.Uid = ((dynamic)item).uid;
        ObbeNia.Contract.DataMonitorDefinition updateIntervalTarget = dataMonitorDefinition;
        updateIntervalTarget.UpdateInterval = ((dynamic)item).updateInterval;
        ObbeNia.Contract.DataMonitorDefinition paddingLeftTarget = dataMonitorDefinition;
        paddingLeftTarget.ZeroPaddingLeft = ((dynamic)item).padLeft;
        ObbeNia.Contract.DataMonitorDefinition paddingRightTarget = dataMonitorDefinition;
        paddingRightTarget.ZeroPaddingRight = ((dynamic)item).padRight;
        ObbeNia.Contract.DataMonitorDefinition serverIdTarget = dataMonitorDefinition;
        serverIdTarget.ServerId = ((dynamic)item).src.serverId;
        ObbeNia.Contract.DataMonitorDefinition portNoTarget = dataMonitorDefinition;
        portNoTarget.PortNo = ((dynamic)item).src.portNo;
        ObbeNia.Contract.DataMonitorDefinition stationNoTarget = dataMonitorDefinition;
        stationNoTarget.StationNo = ((dynamic)item).src.stationNo;
        ObbeNia.Contract.DataMonitorDefinition deviceIdTarget = dataMonitorDefinition;
        deviceIdTarget.DeviceId = ((dynamic)item).src.deviceId;
        ObbeNia.Contract.DataMonitorDefinition ipTarget = dataMonitorDefinition;
        ipTarget.IP = ((dynamic)item).src.ip;
        ObbeNia.Contract.DataMonitorDefinition portTarget = dataMonitorDefinition;
        portTarget.Port = ((dynamic)item).src.port;
        ObbeNia.Contract.DataMonitorDefinition unitTarget = dataMonitorDefinition;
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
