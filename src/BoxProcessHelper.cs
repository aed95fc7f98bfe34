/*
 * Turns each box, group, device, data-monitor, history, alarm, macro, tag and MQTT operation into
 * one HTTP call on a FakeHttpClient that the caller passes in, and returns that client's
 * FakeHttpResponseMessage without reading it. No method reads instance state or depends on another
 * method, so calls can be made in any order; the only instance field is a cache manager given to
 * one constructor. Arguments come in three shapes: typed argument classes, which are usually
 * null-checked; plain objects, which are tested with 'is' and rejected with an exception when the
 * type does not match; and dynamic values, whose members are bound at run time. Each add operation
 * PUTs and its matching update POSTs to the same path. Box-scoped v2 calls put the box number in a
 * boxNo query string and the payload in the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using ObbeNia.Contract;
using IdentityModel;
using Newtonsoft.Json;

namespace ObbeNia
{
    /// <summary>
    /// Every method takes the client as its first argument, so one helper can serve several
    /// clients. Each method builds a relative path, adds an optional JSON body, and hands the
    /// client's response straight back to its caller.
    /// </summary>
    internal class BoxProcessHelper
    {
        /// <summary>
        /// Set only through the one-argument constructor; the parameterless constructor leaves it
        /// null.
        /// </summary>
        private readonly FBoxCacheManager _cacheManager;
        /// <summary>
        /// Media type given to the hand-built PATCH body in UpdateBox; the other methods never pass
        /// a media type themselves.
        /// </summary>
        public const string ApplicationJson = "application/json";

        /// <summary>
        /// Creates a helper without a cache manager, so the field stays null.
        /// </summary>
        public BoxProcessHelper() { }

        /// <summary>
        /// Stores the given cache manager as is, with no null check.
        /// </summary>
        public BoxProcessHelper(FBoxCacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }
        #region Box Group
        /// <summary>
        /// Lists box groups from a fixed path; the second argument is ignored.
        /// </summary>
        public FakeHttpResponseMessage GetBoxGroup(FakeHttpClient httpClient, object o)
        {
            return httpClient.GetAsync("boxgroup");
        }

        /// <summary>
        /// Reads boxGroupName from the dynamic argument at run time and PUTs it as the only body
        /// member. An argument without that member fails with a RuntimeBinderException before any
        /// request is built.
        /// </summary>
        public FakeHttpResponseMessage AddBoxGroup(FakeHttpClient httpClient, dynamic obj)
        {
            return httpClient.PutAsJsonAsync("boxgroup", new { boxGroupName = obj.boxGroupName });
        }
        #endregion

        #region Box Controller
        /// <summary>
        /// The argument is interpolated as the boxNo query value, so its ToString text is sent; a
        /// null argument gives an empty value, as in boxtype?boxNo=.
        /// </summary>
        public FakeHttpResponseMessage GetBoxType(FakeHttpClient httpClient, object obj)
        {
            return httpClient.GetAsync($"boxtype?boxNo={obj}");
        }
        /// <summary>
        /// Reboot is a bodyless POST with the box identifier in the path; an argument of 42 gives
        /// box/42/reboot.
        /// </summary>
        public FakeHttpResponseMessage RebootBox(FakeHttpClient httpClient, object o)
        {
            return httpClient.PostAsync($"box/{o}/reboot", null);
        }
        /// <summary>
        /// Although it only reads cell information, this is a bodyless POST to a path that starts
        /// with get/, not a GET like GetBoxType.
        /// </summary>
        public FakeHttpResponseMessage GetCellInfo(FakeHttpClient httpClient, object o)
        {
            return httpClient.PostAsync($"get/box/{o}/cellinfo", null);
        }
        #endregion

        #region Box device

        /// <summary>
        /// Fetches the full device spec list, the same request that GetBoxDeviceSpecList sends; the
        /// argument is ignored.
        /// </summary>
        public FakeHttpResponseMessage GetPlcs(FakeHttpClient httpClient, object o)
        {
            return httpClient.GetAsync("device/spec");
        }

        /// <summary>
        /// Narrows the spec list by appending the argument as a path segment, so an argument of 3
        /// gives device/spec/3.
        /// </summary>
        public FakeHttpResponseMessage GetDevicePlcByBoxType(FakeHttpClient httpClient, object o)
        {
            return httpClient.GetAsync($"device/spec/{o}");
        }

        /// <summary>
        /// Needs a dynamic argument with uid and devices members. uid goes into the path and
        /// devices is wrapped as the devices member of the PUT body, so uid 7 targets
        /// box/7/device/config.
        /// </summary>
        public FakeHttpResponseMessage BoxPlcConfig(FakeHttpClient httpClient, dynamic o)
        {
            return httpClient.PutAsJsonAsync($"box/{o.uid}/device/config",
                new { devices = o.devices });
        }

        /// <summary>
        /// Triggers a firmware update with a bodyless POST; uid is read from the dynamic argument
        /// and concatenated into box/{uid}/firmware/update.
        /// </summary>
        public FakeHttpResponseMessage UpdateBoxVersion(FakeHttpClient httpClient, dynamic o)
        {
            return httpClient.PostAsync("box/" + o.uid + "/firmware/update", null);
        }
        #endregion
        #region Box group
        /// <summary>
        /// Accepts only an UpdateBoxGroupArgs, whose Uid and Name are posted as uid and name. Any
        /// other value, null included, ends in a plain Exception.
        /// </summary>
        public FakeHttpResponseMessage UpdateBoxGroup(FakeHttpClient httpClient, object obj)
        {
            if (obj is UpdateBoxGroupArgs args)
            {
                return httpClient.PostAsJsonAsync("boxgroup", new { uid = args.Uid, name = args.Name });
            }
            throw new Exception("add box group parameter is error.");
        }

        /// <summary>
        /// Lists registered boxes from box/reg; the argument is ignored.
        /// </summary>
        public FakeHttpResponseMessage GetBoxs(FakeHttpClient httpClient, object obj)
        {
            return httpClient.GetAsync("box/reg");
        }

        /// <summary>
        /// Deletes the group whose Uid is carried in a RemoveBoxGroupArgs; any other argument type
        /// throws before a request is built.
        /// </summary>
        public FakeHttpResponseMessage RemoveBoxGroup(FakeHttpClient httpClient, object obj)
        {
            if (obj is RemoveBoxGroupArgs args)
            {
                return httpClient.DeleteAsync($"boxgroup/{args.Uid}");
            }
            throw new Exception("remove box group error.");
        }

        public FakeHttpResponseMessage GetBoxLocation(FakeHttpClient httpClient, IList<string> boxes)
        {
            // The list itself is the JSON body and goes to the client as is; this method does no
            // null or empty check.
            return httpClient.PostAsJsonAsync("box/locations", boxes);
        }

        public FakeHttpResponseMessage CheckBoxBelongs(FakeHttpClient httpClient, string boxNo)
        {
            // Posts the bare box number as the body value rather than inside a wrapping object.
            return httpClient.PostAsJsonAsync("box/check/belongs", boxNo);
        }

        public FakeHttpResponseMessage UpdateBoxAliasV2(FakeHttpClient httpClient, UpdateBoxArgsV2 args)
        {
            // Posts the whole UpdateBoxArgsV2 as the body, with no null check here.
            return httpClient.PostAsJsonAsync("v2/box/info", args);
        }

        public FakeHttpResponseMessage BatchBoxList(FakeHttpClient httpClient, object args)
        {
            // Batch registration PUTs the caller's object unchanged, so the body shape is left
            // entirely to the caller.
            return httpClient.PutAsJsonAsync("box/batch/register", args);
        }
        #endregion
        #region Box
        /// <summary>
        /// Accepts only a RegisterBoxArgs. BoxGroupId is renamed to groupId in the body, while the
        /// other four values keep their own names in camel case. The path keeps its trailing slash,
        /// box/reg/.
        /// </summary>
        public FakeHttpResponseMessage RegisterBox(FakeHttpClient httpClient, object o)
        {
            if (o is RegisterBoxArgs args)
            {
                return httpClient.PostAsJsonAsync("box/reg/", new
                {
                    boxNo = args.BoxNo,
                    alias = args.Alias,
                    groupId = args.BoxGroupId,
                    boxPassword = args.BoxPassword,
                    groupName = args.GroupName
                });
            }
            throw new Exception("register box error.");
        }

        public FakeHttpResponseMessage GetBoxStateAlarmCount(FakeHttpClient httpClient, BoxCollectionArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // Only BoxNos is posted, not the whole argument, so counts for several boxes come back
            // from one request.
            return httpClient.PostAsJsonAsync("v2/box/state/alarm", args.BoxNos);
        }

        /// <summary>
        /// Reads the lower-case boxId member; member lookup on a dynamic value is case-sensitive,
        /// so an object that exposes BoxId instead fails at run time.
        /// </summary>
        public FakeHttpResponseMessage GetBoxInfo(FakeHttpClient httpClient, dynamic o)
        {
            return httpClient.GetAsync($"box/{o.boxId}");
        }
        #endregion

        #region Box Refresh Setting
        /// <summary>
        /// Uses the same get/ path prefix as GetCellInfo, but sends it as a GET.
        /// </summary>
        public FakeHttpResponseMessage GetBoxRefreshTime(FakeHttpClient httpClient, object o)
        {
            return httpClient.GetAsync($"get/box/{o}/refreshtime");
        }

        /// <summary>
        /// Both the box uid and the new time travel in the path of a bodyless POST; boxUid 5 and
        /// time 30 give box/5/refreshTime/30.
        /// </summary>
        public FakeHttpResponseMessage UpdateBoxRefreshTime(FakeHttpClient httpClient, dynamic o)
        {
            return httpClient.PostAsync($"box/{o.boxUid}/refreshTime/{o.time}", null);
        }
        #endregion

        public FakeHttpResponseMessage GetBox(FakeHttpClient httpClient, dynamic o)
        {
            // Fetches one registration record by the regId member of the dynamic argument.
            return httpClient.GetAsync($"box/reg/{o.regId}");
        }

        /// <summary>
        /// Builds the PATCH request by hand. Json.NET serializes a body holding only id and alias,
        /// and the body is sent as UTF-8 with the ApplicationJson media type. The path is the fixed
        /// box/reg/, so the id in the body picks the record. The dynamic argument must expose Id
        /// and Alias with this capitalization.
        /// </summary>
        public FakeHttpResponseMessage UpdateBox(FakeHttpClient httpClient, dynamic o)
        {
            var content = JsonConvert.SerializeObject(new { id = o.Id, alias = o.Alias });
            // HttpMethod is made from the verb text, so the request line carries exactly PATCH.
            var message = new HttpRequestMessage(new HttpMethod("PATCH"), $"box/reg/")
            {
                Content = new StringContent(content, Encoding.UTF8, ApplicationJson),
            };
            return httpClient.SendAsync(message);
        }

        public FakeHttpResponseMessage ChangeBoxGroup(FakeHttpClient httpClient, dynamic o)
        {
            // Moves a box into another group with a bodyless POST; Id 12 and GroupId 3 give
            // box/12/group/3.
            return httpClient.PostAsync($"box/{o.Id}/group/{o.GroupId}", null);
        }

        public FakeHttpResponseMessage UnregisterBoxV2(FakeHttpClient httpClient, dynamic o)
        {
            // Unregisters through a POST to boxreg/{regid}/del, whereas UnRegisterBox sends a
            // DELETE to box/reg/{regid}. Both read the lower-case regid member.
            return httpClient.PostAsync($"boxreg/{o.regid}/del", null);
        }

        public FakeHttpResponseMessage UnRegisterBox(FakeHttpClient httpClient, dynamic o)
        {
            return httpClient.DeleteAsync($"box/reg/{o.regid}");
        }

        public FakeHttpResponseMessage SetBoxDeviceConfigurationSource(FakeHttpClient httpClient, dynamic o)
        {
            // src is cast to int, so the body is a bare number. If src holds an enum, its
            // underlying value is sent. A value that cannot convert to int makes the dynamic cast
            // throw before any request.
            return httpClient.PostAsJsonAsync($"box/{o.boxId}/primarsource", (int)o.src);
        }

        /// <summary>
        /// Accepts only a GetBoxGroupArgs, whose Uid becomes the last path segment; any other value
        /// throws.
        /// </summary>
        public FakeHttpResponseMessage GetBoxGroupByUid(FakeHttpClient httpClient, object obj)
        {
            if (obj is GetBoxGroupArgs args)
            {
                return httpClient.GetAsync($"boxgroup/{args.Uid}");
            }
            throw new Exception("get box group by uid error.");
        }

        #region Data Monitor
        public FakeHttpResponseMessage AddDMonDefGroup(FakeHttpClient httpClient, dynamic o)
        {
            // Creates a data-monitor definition group; Name and BoxUid from the dynamic argument
            // become name and boxUid in the PUT body.
            return httpClient.PutAsJsonAsync("dmon/def/group", new { name = o.Name, boxUid = o.BoxUid });
        }

        public FakeHttpResponseMessage UpdateDefGroup(FakeHttpClient httpClient, dynamic o)
        {
            // Same path as AddDMonDefGroup but sent as a POST, and the body adds uid to pick the
            // group being changed.
            return httpClient.PostAsJsonAsync("dmon/def/group", new { name = o.Name, boxUid = o.BoxUid, uid = o.Uid });
        }

        public FakeHttpResponseMessage RemoveDefGroup(FakeHttpClient httpClient, object o)
        {
            // The 'is' test guarantees the following 'as' cast succeeds, so args is never null
            // inside the branch. Any other value, null included, throws ArgumentNullException.
            if (o is RemoveDataMonitorGroupArgs)
            {
                var args = o as RemoveDataMonitorGroupArgs;
                return httpClient.DeleteAsync($"dmon/def/group/{args.GroupUid}");
            }
            throw new ArgumentNullException("RemoveDefGroup:args is null");
        }

        public FakeHttpResponseMessage DownLoadPlcsV2(FakeHttpClient httpClient, AddOrUpdatePlcDeviceArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("DownLoadPlcsV2:args is null");
            }
            // Only PlcList is the body and BoxNo goes to the query, so BoxNo B1 gives
            // v2/box/device?boxNo=B1.
            return httpClient.PostAsJsonAsync($"v2/box/device?boxNo={args.BoxNo}", args.PlcList);
        }

        public FakeHttpResponseMessage ChangeBoxOwnerV2(FakeHttpClient httpClient, ChangeBoxOwnerArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // Sends the whole ChangeBoxOwnerArgsV2 as the body; unlike the box-scoped v2 calls,
            // there is no boxNo query.
            return httpClient.PostAsJsonAsync("v2/change/box/owner", args);
        }

        public FakeHttpResponseMessage GetPlcDeviceByBox(FakeHttpClient httpClient,
            BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("GetPlcDeviceByBox:args is null");
            }
            // Reads the PLC devices of one box by its number; a null args throws before any
            // request.
            return httpClient.GetAsync($"v2/box/device?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage GetVNCDeviceByBox(FakeHttpClient httpClient,
            BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("GetVNCDeviceByBox:args is null");
            }
            // Same pattern as GetPlcDeviceByBox, against the vnc sub-path.
            return httpClient.GetAsync($"v2/box/plcdevice/vnc?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage OpenVNC(FakeHttpClient httpClient,
            ValueTuple<BoxArgs, OpenVncArgs> args)
        {
            // The value tuple itself can never be null, so each element is checked. BoxNo from the
            // first element goes to the query, and the whole second element becomes the body.
            if (args.Item1 == null || args.Item2 == null)
            {
                throw new ArgumentNullException("OpenVNC:args is null");
            }
            return httpClient.PostAsJsonAsync($"v2/box/openvnc?boxNo={args.Item1.BoxNo}", args.Item2);
        }

        public FakeHttpResponseMessage GetOpenVNCToken(FakeHttpClient httpClient,
            object o)
        {
            // Parameterless GET; the object argument is ignored.
            return httpClient.GetAsync("vnc/api/server");
        }

        public FakeHttpResponseMessage GetDmonDataSourceId(FakeHttpClient httpClient,
            GetDmonDataSourceIdArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException($"GetDmonDataSourceId:args is null");
            }
            // DmonId goes in the path and BoxNo in the query; DmonId 9 and BoxNo B1 give
            // v2/dmon/9/source?boxNo=B1.
            return httpClient.GetAsync($"v2/dmon/{args.DmonId}/source?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage GetSomeDmonsV2(FakeHttpClient httpClient,
            GetSomeDmonItemsArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException($"GetDmonGroupDmonsV2:args is null");
            }
            // Fetches selected monitor items, with BoxNo in the query and only the Ids collection
            // as the body.
            return httpClient.PostAsJsonAsync($"v2/box/dmon/get?boxNo={args.BoxNo}", args.Ids);
        }
        public FakeHttpResponseMessage GetDmonGroupDmonsV2(FakeHttpClient httpClient,
            BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException($"GetDmonGroupDmonsV2:args is null");
            }
            // Returns the monitor items of a box grouped, using nothing but BoxNo.
            return httpClient.GetAsync($"v2/box/dmon/grouped?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage DeleteDataMonitorDefV2(FakeHttpClient httpClient,
            RemoveDataMonDefArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException($"DeleteDataMonitorDefV2: args is null");
            }

            // Deletion here is a POST of the Ids to a del path, not an HTTP DELETE.
            return httpClient.PostAsJsonAsync($"v2/box/dmon/del?boxNo={args.BoxNo}", args.Ids);
        }

        public FakeHttpResponseMessage UpdateDataMonitorDefV2(FakeHttpClient httpClient,
            UpdateDmonArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException($"UpdateDataMonitorDefV2:args is null");
            }

            // Posts only UpdateDmonList. A PUT to the same path and query is the creation call in
            // AddDataMonitorDefV2.
            return httpClient.PostAsJsonAsync($"v2/box/dmon?boxNo={args.BoxNo}", args.UpdateDmonList);
        }

        public FakeHttpResponseMessage AddDataMonitorDefV2(FakeHttpClient httpClient,
            AddDmonsArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException($"AddDataMonitorDefV2:args is null");
            }

            // Mirrors UpdateDataMonitorDefV2 with PUT, and AddDmons as the body.
            return httpClient.PutAsJsonAsync($"v2/box/dmon?boxNo={args.BoxNo}", args.AddDmons);
        }

        public FakeHttpResponseMessage AddOrUpdateCombinedItem(FakeHttpClient httpClient,
            object o)
        {
            // Only null is rejected; any other object is PUT unchanged, whatever its shape.
            if (o == null)
            {
                throw new ArgumentNullException(nameof(o));
            }
            return httpClient.PutAsJsonAsync("v2/ditem", o);
        }

        public FakeHttpResponseMessage UpdateAlarmDefV2(FakeHttpClient httpClient, UpdateAlarmDefArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException($"UpdateAlarmDefV2:args is null");
            }

            // Only UpdateAlarms is posted; BoxNo selects the box in the query.
            return httpClient.PostAsJsonAsync($"v2/box/alarm?boxNo={args.BoxNo}", args.UpdateAlarms);
        }

        public FakeHttpResponseMessage GetSomeHdataDefinitionV2(FakeHttpClient httpClient,
            GetSomeHdataArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("GetSomeHdataDefinitionV2:args is null");
            }

            // Fetches selected history definitions by Ids, with the box chosen by the query.
            return httpClient.PostAsJsonAsync($"v2/box/hdata/get?boxNo={args.BoxNo}", args.Ids);
        }

        public FakeHttpResponseMessage RemoveHdataDefinitionV2(FakeHttpClient httpClient,
            RemoveHdataArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("RemoveHdataDefinitionV2:args is null");
            }

            // Removal is a POST of Ids to the del path, as in the other v2 definition removals.
            return httpClient.PostAsJsonAsync($"v2/box/hdata/del?boxNo={args.BoxNo}", args.Ids);
        }

        public FakeHttpResponseMessage UpdateHdataDefinitionV2(FakeHttpClient httpClient,
            UpdateHdataDefArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("UpdateHdataDefinitionV2:args is null");
            }

            // Posts UpdateHdatas; AddHdataDefinitionV2 PUTs to the same path and query.
            return httpClient.PostAsJsonAsync($"v2/box/hdata?boxNo={args.BoxNo}", args.UpdateHdatas);
        }

        public FakeHttpResponseMessage AddHdataDefinitionV2(FakeHttpClient httpClient,
            AddHdataDefArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("AddHdataDefinitionV2:args is null");
            }

            // Creation counterpart of UpdateHdataDefinitionV2, sending AddHdatas by PUT.
            return httpClient.PutAsJsonAsync($"v2/box/hdata?boxNo={args.BoxNo}", args.AddHdatas);
        }

        public FakeHttpResponseMessage GetHdataDefinitionsV2(FakeHttpClient httpClient,
            BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("GetHdataDefinitionsV2:args is null");
            }

            // Lists all history definitions of one box by BoxNo.
            return httpClient.GetAsync($"v2/box/hdefs?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage GetAllAlarmDefinitionsV2(FakeHttpClient httpClient,
            BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException($"GetAllAlarmDefinitionsV2:args is null");
            }

            // Lists all alarm definitions of one box; the path matches the v2 alarm add and update
            // calls, but this request is a GET.
            return httpClient.GetAsync($"v2/box/alarm?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage ConfirmAlarm(FakeHttpClient httpClient,
            AlarmConfirmArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException($"ConfirmAlarm:args is null");
            }

            // Confirms one alarm with a bodyless POST to alarm/{AlarmUid}/confirm.
            return httpClient.PostAsync($"alarm/{args.AlarmUid}/confirm", null);
        }

        public FakeHttpResponseMessage GetSomeAlarmDefinitionDtosV2(FakeHttpClient httpClient,
            GetSomeAlarmArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException($"GetSomeAlarmDefinitionDtosV2:args is null");
            }

            // Fetches selected alarm definitions by posting Ids, with the box chosen by BoxNo.
            return httpClient.PostAsJsonAsync($"v2/box/alarm/get?boxNo={args.BoxNo}", args.Ids);
        }

        public FakeHttpResponseMessage RemoveAlarmDefV2(FakeHttpClient httpClient,
            RemoveAlarmDefArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("RemoveAlarmDefV2:args is null");
            }

            // Removes alarm definitions by posting Ids to the del path.
            return httpClient.PostAsJsonAsync($"v2/box/alarm/del?boxNo={args.BoxNo}", args.Ids);
        }

        public FakeHttpResponseMessage AddAlarmDefV2(FakeHttpClient httpClient,
            AddAlarmDefArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException($"AddAlarmDefV2:args is null");
            }

            // Creates alarm definitions by PUTting AddAlarms; UpdateAlarmDefV2 POSTs to the same
            // path.
            return httpClient.PutAsJsonAsync($"v2/box/alarm?boxNo={args.BoxNo}", args.AddAlarms);
        }

        public FakeHttpResponseMessage AddDataMonitorDef(FakeHttpClient httpClient, object o)
        {
            // Creates a definition by PUTting the object as is to dmon/def; UpdateDataMonitorDef
            // POSTs to the same path.
            return httpClient.PutAsJsonAsync("dmon/def", o);
        }

        public FakeHttpResponseMessage UpdateDataMonitorDef(FakeHttpClient httpClient, object o)
        {
            return httpClient.PostAsJsonAsync("dmon/def", o);
        }

        public FakeHttpResponseMessage RemoveDataMonitorDef(FakeHttpClient httpClient, object o)
        {
            // Accepts only a RemoveDataMonitorDefinitionArgs and DELETEs by its Uid. Unlike most
            // neighbours, a wrong or null argument raises ArgumentException rather than
            // ArgumentNullException.
            if (o is RemoveDataMonitorDefinitionArgs)
            {
                var args = o as RemoveDataMonitorDefinitionArgs;
                return httpClient.DeleteAsync($"dmon/def/{args.Uid}");
            }
            throw new ArgumentException("RemoveDataMonitorDef:args is null");
        }
        #endregion

        #region History Item
        public FakeHttpResponseMessage GetHistoryItems(FakeHttpClient httpClient, dynamic o)
        {
            // Lists history definitions for the box whose boxUid is read from the dynamic
            // argument.
            return httpClient.GetAsync($"box/{o.boxUid}/hdata/def");
        }

        /// <summary>
        /// Copies each AddHDataDefinitionArgs property into a camel-case anonymous body for PUT
        /// hdata/def. The nested control block is built only when IsControl is true. When it is
        /// false, control is sent as null and args.Control is never read, so it may be null. When
        /// it is true, a null Control throws NullReferenceException while the body is built.
        /// </summary>
        public FakeHttpResponseMessage AddHistoryItem(FakeHttpClient httpClient, object o)
        {
            if (o is AddHDataDefinitionArgs)
            {
                var args = o as AddHDataDefinitionArgs;
                return httpClient.PutAsJsonAsync("hdata/def", new
                {
                    name = args.Name,
                    boxId = args.BoxId,
                    recordingPeriod = args.RecordingPeriod,
                    desc = args.Desc,
                    stationNo = args.StationNo,
                    deviceId = args.DeviceId,
                    dataType = args.DataType,
                    regId = args.RegId,
                    regWidth = args.RegWidth,
                    intDigits = args.IntDigits,
                    fracDigits = args.FracDigits,
                    mainAddress = args.MainAddress,
                    subAddress = args.SubAddress,
                    subIndex = args.SubIndex,
                    serviceId = args.ServiceId,
                    port = args.Port,
                    isControl = args.IsControl,
                    control = args.IsControl ? new
                    {
                        serviceId = args.Control.ServiceId,
                        port = args.Control.Port,
                        stationNo = args.Control.StationNo,
                        deviceId = args.Control.DeviceId,
                        regId = args.Control.RegId,
                        regWidth = args.Control.RegWidth,
                        mainAddress = args.Control.MainAddress,
                        subAddress = args.Control.SubAddress,
                        subIndex = args.Control.SubIndex,
                        dataType = args.Control.DataType,
                        statue = args.Control.Statue
                    } : null
                });
            }
            // Reached for null or for any argument of another type.
            throw new ArgumentNullException("AddHistoryItem:args is null");

        }

        /// <summary>
        /// Sends the same body as AddHistoryItem plus uid, as a POST to the same path, and follows
        /// the same IsControl rule for Control. A field added to one body is not picked up by the
        /// other.
        /// </summary>
        public FakeHttpResponseMessage UpdateHistoryItem(FakeHttpClient httpClient, object o)
        {
            if (o is UpdateHDataDefinitionArgs)
            {
                var args = o as UpdateHDataDefinitionArgs;
                return httpClient.PostAsJsonAsync("hdata/def", new
                {
                    uid = args.Uid,
                    name = args.Name,
                    boxId = args.BoxId,
                    recordingPeriod = args.RecordingPeriod,
                    desc = args.Desc,
                    stationNo = args.StationNo,
                    deviceId = args.DeviceId,
                    dataType = args.DataType,
                    regId = args.RegId,
                    regWidth = args.RegWidth,
                    intDigits = args.IntDigits,
                    fracDigits = args.FracDigits,
                    mainAddress = args.MainAddress,
                    subAddress = args.SubAddress,
                    subIndex = args.SubIndex,
                    serviceId = args.ServiceId,
                    port = args.Port,
                    isControl = args.IsControl,
                    control = args.IsControl ? new
                    {
                        serviceId = args.Control.ServiceId,
                        port = args.Control.Port,
                        stationNo = args.Control.StationNo,
                        deviceId = args.Control.DeviceId,
                        regId = args.Control.RegId,
                        regWidth = args.Control.RegWidth,
                        mainAddress = args.Control.MainAddress,
                        subAddress = args.Control.SubAddress,
                        subIndex = args.Control.SubIndex,
                        dataType = args.Control.DataType,
                        statue = args.Control.Statue
                    } : null
                });
            }
            throw new ArgumentNullException("UpdateHistoryItem:args is null");
        }

        public FakeHttpResponseMessage RemoveHistoryItem(FakeHttpClient httpClient, object o)
        {
            // Deletes a history definition by the Uid of a RemoveHistoryDefinitionArgs; other
            // types throw.
            if (o is RemoveHistoryDefinitionArgs)
            {
                var args = o as RemoveHistoryDefinitionArgs;
                return httpClient.DeleteAsync($"hdata/def/{args.Uid}");
            }
            throw new ArgumentNullException("RemoveHistoryItem:args is null");
        }
        #endregion
        #region DataMonitorGroup and DataMonitorItem
        public FakeHttpResponseMessage GetDMonGroup(FakeHttpClient httpClient, object o)
        {
            // Reads one monitor group by Uid; any argument other than GetDMonitorGroupArgs throws
            // ArgumentException.
            if (o is GetDMonitorGroupArgs)
            {
                var args = o as GetDMonitorGroupArgs;
                return httpClient.GetAsync($"dmon/def/group/{args.Uid}");
            }
            throw new ArgumentException("get dmongroup error.");
        }

        public FakeHttpResponseMessage GetDMonGroupList(FakeHttpClient httpClient, object o)
        {
            // The argument is interpolated as the box id, so an argument of 8 gives
            // dmon/def/grouped/box/8.
            return httpClient.GetAsync($"dmon/def/grouped/box/{o}");
        }
        #endregion

        #region Box device

        public FakeHttpResponseMessage GetBoxDevice(FakeHttpClient httpClient, object obj)
        {
            // Lists box devices from a fixed path; the argument is ignored.
            return httpClient.GetAsync("box/device");
        }

        public FakeHttpResponseMessage GetBoxDeviceSpecList(FakeHttpClient httpClient, object obj)
        {
            // Same request as GetPlcs.
            return httpClient.GetAsync("device/spec");
        }

        public FakeHttpResponseMessage GetBoxDeviceSpecByDeviceId(FakeHttpClient httpClient, object obj)
        {
            // Only a boxed int passes. A long such as 5L or a string "5" fails the test and throws
            // ArgumentNullException even though it is not null.
            if (obj is int)
            {
                return httpClient.GetAsync($"device/{obj}/spec");
            }
            throw new ArgumentNullException("GetBoxDeviceSpecByDeviceId:args is null");
        }
        #endregion

        #region Alarm Group
        /// <summary>
        /// Takes plain parameters instead of an argument object, and sends name, memo and the box
        /// uid in a PUT body under the Pascal-case names Name, Memo and BoxUid.
        /// </summary>
        public FakeHttpResponseMessage AddAlarmGroup(FakeHttpClient httpClient, string name, string memo, long uid)
        {
            return httpClient.PutAsJsonAsync("alarm/group", new
            {
                Name = name,
                Memo = memo,
                BoxUid = uid,
            });
        }

        public FakeHttpResponseMessage UpdateAlarmGroup(FakeHttpClient httpClient, dynamic obj)
        {
            // POSTs the same members plus Uid to update an existing group; each member is read
            // from the dynamic argument.
            return httpClient.PostAsJsonAsync("alarm/group", new
            {
                Name = obj.Name,
                Memo = obj.Memo,
                BoxUid = obj.BoxUid,
                Uid = obj.Uid
            });
        }

        public FakeHttpResponseMessage RemoveAlarmGroup(FakeHttpClient httpClient, object obj)
        {
            // Any argument that is not a RemoveAlarmGroupArgs, null included, throws. Otherwise
            // args is definitely assigned after the if, and its Uid is deleted.
            if (!(obj is RemoveAlarmGroupArgs args))
            {
                throw new ArgumentNullException("args");
            }
            return httpClient.DeleteAsync($"alarm/group/{args.Uid}");
        }

        public FakeHttpResponseMessage GetAllAlarmGroup(FakeHttpClient httpClient, object obj)
        {
            // The argument is interpolated as the box id in box/{obj}/alarm/group.
            return httpClient.GetAsync($"box/{obj}/alarm/group");
        }
        #endregion
        #region Alarm Target
        public FakeHttpResponseMessage AddAlarmTarget(FakeHttpClient httpClient, dynamic obj)
        {
            // This body reads Enable from the argument, while UpdateAlarmTarget reads Enabled.
            // Callers must supply the member name each method expects, or binding fails at run
            // time.
            return httpClient.PutAsJsonAsync("alarm/target", new
            {
                Name = obj.Name,
                Cellphone = obj.Cellphone,
                Email = obj.Email,
                Enable = obj.Enable,
                Memo = obj.Memo,
                GroupIds = obj.GroupIds,
                BoxUid = obj.BoxUid,
            });

        }

        public FakeHttpResponseMessage UpdateAlarmTarget(FakeHttpClient httpClient, dynamic obj)
        {
            // Adds Uid to select the target being changed; see the Enable and Enabled note on
            // AddAlarmTarget.
            return httpClient.PostAsJsonAsync("alarm/target", new
            {
                Name = obj.Name,
                Cellphone = obj.Cellphone,
                Email = obj.Email,
                Enabled = obj.Enabled,
                Memo = obj.Memo,
                GroupIds = obj.GroupIds,
                BoxUid = obj.BoxUid,
                Uid = obj.Uid,
            });
        }

        public FakeHttpResponseMessage RemoveAlarmTarget(FakeHttpClient httpClient, object obj)
        {
            // Deletes a target by the Uid of a RemoveTargetArgs; other types throw.
            if (!(obj is RemoveTargetArgs args))
            {
                throw new ArgumentNullException("args");
            }
            return httpClient.DeleteAsync($"alarm/target/{args.Uid}");
        }

        public FakeHttpResponseMessage GetAlarmTarget(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is GetAlarmTargetArgs args))
            {
                throw new ArgumentNullException("args");
            }
            // Builds the path by concatenation, which gives the same alarm/target/{Uid} as
            // interpolation would.
            return httpClient.GetAsync("alarm/target/" + args.Uid);
        }

        public FakeHttpResponseMessage GetAlarmTargetList(FakeHttpClient httpClient, dynamic obj)
        {
            // Reads BoxUid, capitalized, from the dynamic argument.
            return httpClient.GetAsync($"box/{obj.BoxUid}/alarm/target");
        }
        #endregion
        #region Alarm Definition
        public FakeHttpResponseMessage AddAlarmDef(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is AddAlarmDefinitonArgs args))
            {
                throw new ArgumentNullException("args");
            }

            // DataType and ConditionCombineMethod are cast to int, so both go out as numbers. The
            // other members are copied under their own Pascal-case names.
            return httpClient.PutAsJsonAsync("alarm/def", new
            {
                AlarmGroupUid = args.AlarmGroupUid,
                BoxId = args.BoxId,
                StationNo = args.StationNo,
                DeviceId = args.DeviceId,
                DataType = (int)args.DataType,
                RegId = args.RegId,
                RegWidth = args.RegWidth,
                Condition1 = args.Condition1,
                Condition2 = args.Condition2,
                Operand1 = args.Operand1,
                Operand2 = args.Operand2,
                ConditionCombineMethod = (int)args.ConditionCombineMethod,
                AlarmMessage = args.AlarmMessage,
                Memo = args.Memo,
                MainAddress = args.MainAddress,
                SubAddress = args.SubAddress,
                SubIndex = args.SubIndex,
                ServiceId = args.ServiceId,
                PortNo = args.PortNo,

            });
        }

        public FakeHttpResponseMessage UpdateAlarmDef(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is UpdateAlarmDefinitonArgs args))
            {
                throw new ArgumentNullException("args");
            }
            // Sends the same body as AddAlarmDef plus AlarmDefUid, as a POST to the same path.
            return httpClient.PostAsJsonAsync("alarm/def", new
            {
                AlarmDefUid = args.AlarmDefUid,
                BoxId = args.BoxId,
                AlarmGroupUid = args.AlarmGroupUid,
                StationNo = args.StationNo,
                DeviceId = args.DeviceId,
                DataType = (int)args.DataType,
                RegId = args.RegId,
                RegWidth = args.RegWidth,
                Condition1 = args.Condition1,
                Condition2 = args.Condition2,
                Operand1 = args.Operand1,
                Operand2 = args.Operand2,
                ConditionCombineMethod = (int)args.ConditionCombineMethod,
                AlarmMessage = args.AlarmMessage,
                Memo = args.Memo,
                MainAddress = args.MainAddress,
                SubAddress = args.SubAddress,
                SubIndex = args.SubIndex,
                ServiceId = args.ServiceId,
                PortNo = args.PortNo,
            });
        }

        public FakeHttpResponseMessage RemoveAlarmDef(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is RemoveAlarmDefinitionArgs args))
            {
                throw new ArgumentNullException("args");
            }

            // Deletes by AlarmDefUid after the same negated type test used by the other alarm
            // removals.
            return httpClient.DeleteAsync($"alarm/def/{args.AlarmDefUid}");
        }

        public FakeHttpResponseMessage GetAlarmDefinition(FakeHttpClient httpClient, dynamic obj)
        {
            // The lower-case uid member of the dynamic argument picks the definition.
            return httpClient.GetAsync($"alarm/def/{obj.uid}");
        }

        public FakeHttpResponseMessage GetAlarmDefinitions(FakeHttpClient httpClient, dynamic obj)
        {
            // The lower-case boxUid member picks the box whose definitions are listed.
            return httpClient.GetAsync($"box/{obj.boxUid}/alarm/def");
        }
        #endregion

        #region Alarm Event
        public FakeHttpResponseMessage GetAlarmEventList(FakeHttpClient httpClient, object obj)
        {
            // Uses 'as' followed by a null check, so a wrong type and null are treated alike.
            var args = obj as GetAlamrEventArgs;
            if (args == null)
            {
                throw new ArgumentNullException("GetAlarmEventList: args is null");
            }
            // Both times pass through JsEpochTime before they enter the query. Code is sent as
            // name and Name is sent as realname, so the two values swap labels on the wire.
            return httpClient.GetAsync(
                $"v2/box/{args.BoxUid}/alarm/data?beginTime={args.BeginTime.JsEpochTime()}&endTime={args.EndTime.JsEpochTime()}&limit={args.Limit}&name={args.Code}&realname={args.Name}");
        }

        public FakeHttpResponseMessage GetAlarmV2Q2(FakeHttpClient httpClient, object obj)
        {
            // Posts the whole query object; nameof(query) names the pattern variable in the
            // exception.
            if (!(obj is GetAlarmV2Q2Args query))
            {
                throw new ArgumentNullException(nameof(query));
            }
            return httpClient.PostAsJsonAsync("v2/alarm/data", query);
        }

        #endregion
        #region Data
        /// <summary>
        /// 获取历史数据
        /// </summary>
        /// <param name="obj">Item中的时间(毫秒)是指UTC 1970年0时0分0秒经过的时间差</param>
        /// <returns></returns>
        public FakeHttpResponseMessage GetHdataV2Q2(FakeHttpClient httpClient, object obj)
        {
            // Posts the whole GetHdataV2Q2Args to v2/hdata/data; any other type throws.
            if (!(obj is GetHdataV2Q2Args query))
            {
                throw new ArgumentNullException(nameof(query));
            }
            return httpClient.PostAsJsonAsync("v2/hdata/data", query);
        }

        /// <summary>
        /// 分页获取数据
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public FakeHttpResponseMessage GetHdataV2Q1(FakeHttpClient httpClient, object obj)
        {
            // Unlike GetHdataV2Q2 this is a GET. The box id goes in the path, and the already
            // converted BeginTimeJsEpoch and EndTimeJsEpoch, Limit and Name go in the query.
            if (!(obj is GetHdataV2Q1Args query))
            {
                throw new ArgumentNullException(nameof(query));
            }
            return httpClient.GetAsync($"v2/box/{query.BoxId}/hdata/data?beginTime={query.BeginTimeJsEpoch}&endTime={query.EndTimeJsEpoch}&limit={query.Limit}&name={query.Name}");
        }

        public FakeHttpResponseMessage GetHistoryDataList(FakeHttpClient client, object o)
        {
            // Accepts only a GetHDataArgs; the fixed g=0 in the query below is sent unchanged on
            // every call.
            if (!(o is GetHDataArgs args))
            {
                throw new ArgumentNullException("args");
            }

            // ToEpochTime yields whole seconds, and multiplying by 1000 gives the milliseconds the
            // query uses, so 1,600,000,000 seconds becomes begin=1600000000000. Sub-second parts
            // are lost before the multiplication.
            var startTimestamp = args.StartTime.ToEpochTime() * 1000;
            var endTimestamp = args.EndTime.ToEpochTime() * 1000;
            // DataType is cast to int for dt, and MaxCount is sent as limit.
            return client.GetAsync($"hdata/{args.Uid}?dt={(int)args.DataType}&g=0&begin={startTimestamp}&end={endTimestamp}&limit={args.MaxCount}");
        }

        public FakeHttpResponseMessage GetBoxByBoxNo(FakeHttpClient httpClient, object obj)
        {
            // Any non-null argument is accepted and written with its ToString text, so both a
            // number and a string work.
            if (obj != null)
            {
                return httpClient.GetAsync($"box/reg/boxno/{obj}");
            }
            throw new Exception("get box by boxNo error.");
        }

        public FakeHttpResponseMessage GetBoxByBoxUid(FakeHttpClient httpClient, object obj)
        {
            // Only a string passes here, unlike GetBoxByBoxNo, which takes any non-null value.
            if (obj is string)
            {
                return httpClient.GetAsync($"box/reg/boxuid/{obj}");
            }
            throw new Exception("get box by boxUid error.");
        }

        public FakeHttpResponseMessage GetDMonDefByUid(FakeHttpClient httpClient, object obj)
        {
            // Reads one monitor definition by the Uid of a GetDataMonitorDefArgs; other types
            // throw.
            if (!(obj is GetDataMonitorDefArgs args))
            {
                throw new ArgumentNullException("args");
            }
            return httpClient.GetAsync($"dmon/def/{args.Uid}");
        }

        /// <summary>
        /// 获取Box信息
        /// </summary>
        /// <param name="httpClient"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public FakeHttpResponseMessage GetBoxInfoByRegId(FakeHttpClient httpClient, object obj)
        {
            // Only a boxed long is accepted. An int such as 5 fails the test and throws
            // ArgumentNullException even though it is not null.
            if (obj is long)
            {
                return httpClient.GetAsync($"box/reg/{obj}");
            }
            throw new ArgumentNullException("GetBoxInfoByRegId:args is null");
        }



        public FakeHttpResponseMessage WriteValue(FakeHttpClient httpClient, object obj)
        {
            // Any value other than a DataMonitorWriteValueArgs, null included, throws before a
            // request is built.
            if (!(obj is DataMonitorWriteValueArgs args))
            {
                throw new ArgumentNullException("WriteValue:args is null");
            }
            // Type is cast to int, and Value is typed as object in the body, so the serializer
            // writes it by its runtime type.
            return httpClient.PostAsJsonAsync("dmon/value", new
            {
                datamonitorUid = args.DataMonitorUid,
                type = (int)args.Type,
                value = (object)args.Value
            });
        }

        /// <summary>
        /// Items can be named two ways. If NamesWithGroup has at least one entry, it is split into
        /// index-aligned names and groups arrays, so [(a,g1),(b,g2)] gives names [a,b] and groups
        /// [g1,g2]. Otherwise Names is used and groups is null. Ids, Timeout, UseCache and ExpireIn
        /// are copied unchanged.
        /// </summary>
        public FakeHttpResponseMessage GetDMonValueV2(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is GetDMonValueArgs args))
            {
                throw new ArgumentNullException("GetDMonValueV2:args is null");
            }

            string[] names;
            string[] groups;
            // A null NamesWithGroup makes the lifted comparison null > 0 false, so control falls
            // through to Names.
            if(args.NamesWithGroup?.Count > 0)
            {
                names = args.NamesWithGroup.Select(x => x.Item1).ToArray();
                groups = args.NamesWithGroup.Select(x => x.Item2).ToArray();
            }
            else
            {
                // Names may itself be null, in which case names stays null and the body carries
                // null for both lists.
                names = args.Names?.ToArray();
                groups = null;
            }

            // BoxNo selects the box in the query; the rest of the request is the anonymous body
            // built from the arrays above.
            return httpClient.PostAsJsonAsync($"v2/dmon/value/get?boxNo={args.BoxNo}", new
            {
                Names = names,
                Ids = args.Ids,
                Timeout = args.Timeout,
                UseCache=args.UseCache,
                Groups =groups,
                ExpireIn = args.ExpireIn
            });
        }

        public FakeHttpResponseMessage WriteValueInPath(FakeHttpClient httpClient, dynamic obj)
        {
            // Only a null argument is rejected; id and value are then bound at run time.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            // Both id and value go into the path of a bodyless POST; id 4 and value 1 give
            // dmon/4/value/1.
            return httpClient.PostAsync($"dmon/{obj.id}/value/{obj.value}", null);
        }

        /// <summary>
        /// This overload is chosen when the argument's static type is not
        /// IList&lt;MultiWriteValueRequest&gt;. It posts to v2/box/multi/write/value, a different
        /// path from the typed overload below.
        /// </summary>
        public FakeHttpResponseMessage MultiWriteValue(FakeHttpClient httpClient, object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            return httpClient.PostAsJsonAsync("v2/box/multi/write/value", obj);
        }

        public FakeHttpResponseMessage WriteValueV2(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorWriteValueArgsV2 args))
            {
                throw new ArgumentNullException("WriteValueV2: args is null");
            }
            // BoxNo goes to the query. The body carries uid, name, group name and Flag next to the
            // int-cast Type and the object-typed Value.
            return httpClient.PostAsJsonAsync($"v2/dmon/value?boxNo={args.BoxNo}", new
            {
                datamonitorUid = args.DataMonitorUid,
                datamonitorName = args.DataMonitorName,
                type = (int)args.Type,
                value = (object)args.Value,
                groupName = args.DataMonitorGroupName,
                flag = args.Flag
            });
        }

        /// <summary>
        /// 根据位（记录）设置PlC当中的值
        /// </summary>
        /// <param name="httpClient"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public FakeHttpResponseMessage WriteValueByBit(FakeHttpClient httpClient, DmonWriteValueByBitArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // Posts the whole argument, with BoxId also placed in the path.
            return httpClient.PostAsJsonAsync($"v2/box/{args.BoxId}/dmon/value/bit", args);
        }
        /// <summary>
        /// Start datamonitor points for collecting
        /// </summary>
        /// <param name="httpClient"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public FakeHttpResponseMessage StartDMonEntries(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorPointArgs pointArgs))
            {
                throw new ArgumentNullException("StartDMonEntries:args is null");
            }
            // The uid appears twice, in the path and as datamonitorUid inside a body object;
            // StopDMonEntries instead posts the bare uid.
            return httpClient.PostAsJsonAsync($"dmon/{pointArgs.DataMonitorUid}/start", new
            {
                datamonitorUid = pointArgs.DataMonitorUid
            });
        }
        /// <summary>
        /// Start datamonitor group for collecting
        /// </summary>
        /// <param name="httpClient"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public FakeHttpResponseMessage StartDMonGroupEntries(FakeHttpClient httpClient, object obj)
        {
            if (obj is DataMonitorGroupArgs args)
            {
                // The group uid is sent both in the path and as the bare body value.
                return httpClient.PostAsJsonAsync($"dmon/group/{args.DataMonitorGroupUid}/start", args.DataMonitorGroupUid);
            }
            throw new ArgumentNullException("StartDMonGroupEntries:args is null");
        }

        public FakeHttpResponseMessage StopDMonGroupEntries(FakeHttpClient httpClient, object obj)
        {
            if (obj is DataMonitorGroupArgs args)
            {
                // Stop counterpart of StartDMonGroupEntries, with the uid placed the same way.
                return httpClient.PostAsJsonAsync($"dmon/group/{args.DataMonitorGroupUid}/stop", args.DataMonitorGroupUid);
            }
            throw new ArgumentNullException("StopDMonGroupEntries:args is null");
        }

        public FakeHttpResponseMessage StartDMonGroupListEntries(FakeHttpClient httpClient, object obj)
        {
            if (obj is DataMonitorGroupsArgs args)
            {
                // Starts a list of groups at once by posting DataMonitorGroupList.
                return httpClient.PostAsJsonAsync("dmon/group/start", args.DataMonitorGroupList);
            }
            throw new ArgumentNullException("StartDMonGroupListEntries:args is null");
        }

        public FakeHttpResponseMessage StopDMonGroupListEntries(FakeHttpClient httpClient, object obj)
        {
            if (obj is DataMonitorGroupsArgs args)
            {
                // Stops a list of groups at once, mirroring StartDMonGroupListEntries.
                return httpClient.PostAsJsonAsync("dmon/group/stop", args.DataMonitorGroupList);
            }
            throw new ArgumentNullException("StopDMonGroupListEntries:args is null");
        }

        public FakeHttpResponseMessage StartBoxMonitorEntries(FakeHttpClient httpClient, long boxId)
        {
            // Starts collection for a whole box by its id with a bodyless POST.
            return httpClient.PostAsync($"box/{boxId}/dmon/start", null);
        }

        public FakeHttpResponseMessage StopBoxMonitorEntries(FakeHttpClient httpClient, long boxId)
        {
            // Stops collection for a whole box, mirroring StartBoxMonitorEntries.
            return httpClient.PostAsync($"box/{boxId}/dmon/stop", null);
        }
        /// <summary>
        /// Stop datamonitor points for collecting
        /// </summary>
        /// <param name="httpClient"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public FakeHttpResponseMessage StopDMonEntries(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorPointArgs pointArgs))
            {
                throw new ArgumentNullException("pointArgs");
            }
            // Posts the bare uid as the body while also placing it in the path.
            return httpClient.PostAsJsonAsync($"dmon/{pointArgs.DataMonitorUid}/stop", pointArgs.DataMonitorUid);
        }
        /// <summary>
        /// Start data monitor entries
        /// </summary>
        /// <param name="httpClient"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public FakeHttpResponseMessage StartSomeDataMonitorEntries(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorPointsArgs args))
            {
                throw new ArgumentNullException("args");
            }

            // Posts DataMonitorList to dmon/start; StartSomeDataMonitorEntriesConnect reaches the
            // same path with a bare IList<long>.
            return httpClient.PostAsJsonAsync($"dmon/start", args.DataMonitorList);
        }

        public FakeHttpResponseMessage StartSomeDataMonitorEntriesByNameOnly(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorPointsByNameArgs args))
            {
                throw new ArgumentNullException("args");
            }

            // BoxNo goes to the query and the list to the body. The path carries /only/, unlike
            // StartSomeDataMonitorEntriesByNameConnect, which posts to dmon/start/byname.
            return httpClient.PostAsJsonAsync($"dmon/start/only/byname?boxNo={args.BoxNo}", args.DataMonitorList);
        }

        public FakeHttpResponseMessage StartDmonItemByNames(FakeHttpClient httpClient, StartDmonItemByNamesArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // Posts Names with BoxNo in the query to box/dmon/start/byname.
            return httpClient.PostAsJsonAsync($"box/dmon/start/byname?boxNo={args.BoxNo}", args.Names);
        }

        public FakeHttpResponseMessage StopDmonItemByNames(FakeHttpClient httpClient, StopDmonItemByNamesArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // Posts Names with BoxNo in the query to dmon/stop/byname, the same path
            // StopSomeDataMonitorPointsByName uses.
            return httpClient.PostAsJsonAsync($"dmon/stop/byname?boxNo={args.BoxNo}", args.Names);
        }

        public FakeHttpResponseMessage StartSomeDataMonitorEntriesByGroupedNameOnly(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorPointsByGroupedNameArgs args))
            {
                throw new ArgumentNullException("args");
            }

            // Same argument type as the next two methods; this variant posts to the /only/
            // grouped-name start path.
            return httpClient.PostAsJsonAsync($"dmon/start/only/bygroupedname?boxNo={args.BoxNo}", args.DataMonitorList);
        }

        public FakeHttpResponseMessage StartSomeDataMonitorEntriesByGroupedName(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorPointsByGroupedNameArgs args))
            {
                throw new ArgumentNullException("args");
            }

            // Grouped-name start without /only/ in the path; otherwise identical to the method
            // above.
            return httpClient.PostAsJsonAsync($"dmon/start/bygroupedname?boxNo={args.BoxNo}", args.DataMonitorList);
        }

        public FakeHttpResponseMessage StopSomeDataMonitorEntriesByGroupedName(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorPointsByGroupedNameArgs args))
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Grouped-name stop, posting DataMonitorList with BoxNo in the query.
            return httpClient.PostAsJsonAsync($"dmon/stop/bygroupedname?boxNo={args.BoxNo}", args.DataMonitorList);
        }
        /// <summary>
        /// Start data monitor entries
        /// </summary>
        /// <param name="httpClient"></param>
        /// <param name="o"></param>
        /// <returns></returns>
        public FakeHttpResponseMessage StartSomeDataMonitorEntriesConnect(FakeHttpClient httpClient, object o)
        {
            // Matches any object implementing IList<long>, such as List<long> or long[]. A
            // List<int> does not match and throws.
            if (!(o is IList<long> args))
            {
                throw new ArgumentNullException("StartSomeDataMonitorEntriesConnect:args is null");
            }

            return httpClient.PostAsJsonAsync($"dmon/start", args);
        }

        public FakeHttpResponseMessage StartSomeDataMonitorEntriesByNameConnect(FakeHttpClient httpClient, object o)
        {
            // The type test is exact on Tuple<IList<string>, string>. Tuple is an invariant
            // generic class, so a Tuple<List<string>, string> fails even though List<string>
            // implements IList<string>. Item2 is the box number for the query, and Item1 is the
            // names body.
            if (!(o is Tuple<IList<string>, string> args))
            {
                throw new ArgumentNullException("StartSomeDataMonitorEntriesConnect:args is null");
            }

            return httpClient.PostAsJsonAsync($"dmon/start/byname?boxNo={args.Item2}", args.Item1);
        }

        public FakeHttpResponseMessage StartTheseDataMonitorPointsOnly(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorPointsArgs args))
            {
                throw new ArgumentNullException("StartTheseDataMonitorPointsOnly:args is null");
            }

            // Posts DataMonitorList to dmon/start/only; any argument other than
            // DataMonitorPointsArgs throws.
            return httpClient.PostAsJsonAsync($"dmon/start/only", args.DataMonitorList);
        }

        public FakeHttpResponseMessage StopSomeDataMonitorPoints(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorPointsArgs args))
            {
                throw new ArgumentNullException("StopSomeDataMonitorPoints:args is null");
            }

            // Stop counterpart of StartSomeDataMonitorEntries, with the same list body.
            return httpClient.PostAsJsonAsync($"dmon/stop", args.DataMonitorList);
        }

        public FakeHttpResponseMessage StopSomeDataMonitorPointsByName(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorPointsByNameArgs args))
            {
                throw new ArgumentNullException("StopSomeDataMonitorPointsByName:args is null");
            }

            // Stops items by name, with BoxNo in the query and DataMonitorList as the body.
            return httpClient.PostAsJsonAsync($"dmon/stop/byname?boxNo={args.BoxNo}", args.DataMonitorList);
        }


        public FakeHttpResponseMessage StartSpecificDataMonitorGroupOnly(FakeHttpClient httpClient, object obj)
        {
            if (!(obj is DataMonitorGroupsArgs args))
            {
                throw new ArgumentNullException("StartSpecificDataMonitorGroupOnly:args is null");
            }

            // Posts DataMonitorGroupList to the /only/ group start path.
            return httpClient.PostAsJsonAsync($"dmon/group/start/only", args.DataMonitorGroupList);
        }
        #endregion

        public FakeHttpResponseMessage BoxSyncBoxState(FakeHttpClient httpClient, object obj)
        {
            // Ignores its argument and posts a fixed body.
            return httpClient.PostAsJsonAsync("boxstate/sync", "");
        }

        public FakeHttpResponseMessage HdataItemNameConvertUid(FakeHttpClient httpClient, HistoryUidConverToNameArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // Posts the whole argument and repeats BoxNo in the query.
            return httpClient.PostAsJsonAsync($"v2/hdataitem/convertuid?boxNo={args.BoxNo}", args);
        }

        public FakeHttpResponseMessage GetSomeHdataItems(FakeHttpClient httpClient,
            GetSomeHdataItemArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Builds a new body holding just Ids and Names; this method places no rule on either
            // being null or empty.
            return httpClient.PostAsJsonAsync($"v2/hdataitems/get?boxNo={args.BoxNo}",
                new
                {
                    Ids = args.Ids,
                    Names = args.Names
                });
        }

        public FakeHttpResponseMessage GetHdataItems(FakeHttpClient httpClient, BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Lists history items of one box by BoxNo.
            return httpClient.GetAsync($"v2/hdataitems?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage RemoveHdataItems(FakeHttpClient httpClient,
            RemoveHdataItemArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Removal is a POST to the del path, with Ids and Names wrapped in one body object.
            return httpClient.PostAsJsonAsync($"v2/hdataitems/del?boxNo={args.BoxNo}",
                new { Ids = args.Ids, Names = args.Names });
        }

        public FakeHttpResponseMessage AddHdataItems(FakeHttpClient httpClient,
            AddHdataItemArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Creates history items by PUTting HdataItems; UpdateHdataItem POSTs to the same path.
            return httpClient.PutAsJsonAsync($"v2/hdataitems?boxNo={args.BoxNo}",
                args.HdataItems);
        }

        public FakeHttpResponseMessage UpdateHdataItem(FakeHttpClient httpClient,
            UpdateHdataItemArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // POSTs HdataItems to the same path and query used for creation.
            return httpClient.PostAsJsonAsync($"v2/hdataitems?boxNo={args.BoxNo}",
                args.HdataItems);
        }

        public FakeHttpResponseMessage GetHdataItemData(FakeHttpClient httpClient, object args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Generic history data query: any non-null object is posted as is.
            return httpClient.PostAsJsonAsync($"v2/hdata/get", args);
        }

        public FakeHttpResponseMessage GetBoxStateLog(FakeHttpClient httpClient, dynamic requeset)
        {
            // Reads startTime, endTime, boxNo and limit from the dynamic argument into begin, end,
            // boxNo and limit; tr is fixed at 0.
            return httpClient.GetAsync(
                $"bslog?begin={requeset.startTime}&end={requeset.endTime}&boxNo={requeset.boxNo}&limit={requeset.limit}&tr=0");
        }

        public FakeHttpResponseMessage ExportHdataChannelsCsvData(FakeHttpClient httpClient, object args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // Because this is a GET, the argument is serialized with Json.NET and URL-encoded into
            // the json query parameter, so {"a":1} becomes %7B%22a%22%3A1%7D.
            var json = WebUtility.UrlEncode(JsonConvert.SerializeObject(args));
            return httpClient.GetAsync($"v2/hdata?json={json}");
        }

        public FakeHttpResponseMessage ForceSyncData(FakeHttpClient httpClient, object obj)
        {
            if (obj != null)
            {
                // Unboxes straight to long, so only a boxed long works. A boxed int passes the
                // null check but throws InvalidCastException here. The uid goes in the path and is
                // also sent as the body.
                var boxUid = (long)obj;
                return httpClient.PostAsJsonAsync($"box/{boxUid}/syncitem", boxUid);
            }

            throw new ArgumentNullException("StartDMonGroupEntries:args is null");
        }

        public FakeHttpResponseMessage GetCommserverUrl(FakeHttpClient httpClient,
            object args)
        {
            // Fetches the server URL from a fixed path; the argument is ignored.
            return httpClient.GetAsync("boxserver/url");
        }

        public FakeHttpResponseMessage GetBoxAlarmGroups(FakeHttpClient httpClient,
            object args)
        {
            // Posts the argument as is, with no null check.
            return httpClient.PostAsJsonAsync("v2/alarm/group/get",
                args);
        }

        public FakeHttpResponseMessage AddBoxAlarmGroups(FakeHttpClient httpClient,
            AddBoxAlarmGroupArgs args)
        {
            // Creates alarm groups by PUTting the whole argument; the update below POSTs to the
            // same path.
            return httpClient.PutAsJsonAsync("v2/alarm/group",
                args);
        }

        public FakeHttpResponseMessage UpdateBoxAlarmGroups(FakeHttpClient httpClient,
            UpdateBoxAlarmGroupArgs args)
        {
            // Updates alarm groups by POSTing the whole argument.
            return httpClient.PostAsJsonAsync("v2/alarm/group",
                args);
        }

        public FakeHttpResponseMessage RemoveBoxAlarmGroups(FakeHttpClient httpClient,
            RemoveBoxAlarmGroupArgs args)
        {
            // Removal is a POST of the whole argument to the del path.
            return httpClient.PostAsJsonAsync("v2/alarm/group/del",
                args);
        }

        public FakeHttpResponseMessage GetContacts(FakeHttpClient httpClient, object args)
        {
            // Lists contacts from a fixed path; the argument is ignored.
            return httpClient.GetAsync("v2/contacts");
        }

        public FakeHttpResponseMessage AddContacts(FakeHttpClient httpClient,
            AddAlarmContactArgs args)
        {
            // Creates a contact by PUTting the whole argument; UpdateContacts POSTs to the same
            // path.
            return httpClient.PutAsJsonAsync("v2/contact", args);
        }

        public FakeHttpResponseMessage UpdateContacts(FakeHttpClient httpClient,
            UpdateAlarmContactArgs args)
        {
            // Updates a contact by POSTing the whole argument.
            return httpClient.PostAsJsonAsync("v2/contact", args);
        }

        public FakeHttpResponseMessage DeleteContact(FakeHttpClient httpClient,
            RemoveAlarmContactArgs args)
        {
            // Removes a contact with an HTTP DELETE by Uid in the path. With no null check, a null
            // args throws NullReferenceException when Uid is read.
            return httpClient.DeleteAsync($"v2/contact/{args.Uid}");
        }


        public FakeHttpResponseMessage GetAllMacroScripts(FakeHttpClient httpClient,
            BoxArgs args)
        {
            // This and the following macro, execute-plan, tag, setting and MQTT calls read
            // args.BoxNo without a null check, so a null argument throws NullReferenceException
            // before any request.
            return httpClient.GetAsync($"v2/box/macroscript?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage GetSingleMacroScript(FakeHttpClient httpClient,
            GetSingleMacroScriptArgs args)
        {
            // Posts the whole argument to pick one script, with BoxNo repeated in the query.
            return httpClient.PostAsJsonAsync($"v2/box/macroscript/get/single?boxNo={args.BoxNo}", args);
        }

        public FakeHttpResponseMessage AddMacroScript(FakeHttpClient httpClient,
            AddMacroScriptArgs args)
        {
            // Creates a macro script by PUTting the whole argument; UpdateMacroScript POSTs to the
            // same path.
            return httpClient.PutAsJsonAsync($"v2/box/macroscript?boxNo={args.BoxNo}",
                args);
        }

        public FakeHttpResponseMessage UpdateMacroScript(FakeHttpClient httpClient,
            UpdateMacroScriptArgs args)
        {
            // Updates a macro script by POSTing the whole argument.
            return httpClient.PostAsJsonAsync($"v2/box/macroscript?boxNo={args.BoxNo}",
                args);
        }

        public FakeHttpResponseMessage RemoveMacroScript(FakeHttpClient httpClient,
            RemoveMacroScriptArgs args)
        {
            // Removes a script by POSTing the whole argument to the del path.
            return httpClient.PostAsJsonAsync($"v2/box/macroscript/del?boxNo={args.BoxNo}",
                args);
        }

        public FakeHttpResponseMessage GetMacroExecutePlans(FakeHttpClient httpClient,
            BoxArgs args)
        {
            // Lists execute plans of one box by BoxNo.
            return httpClient.GetAsync($"v2/box/executeplan?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage GetSingleMacroExecutePlan(FakeHttpClient httpClient,
            GetSingleExecutePlanArgs args)
        {
            // Posts the whole argument to pick one execute plan.
            return httpClient.PostAsJsonAsync($"v2/box/executeplan/get/single?boxNo={args.BoxNo}",
                args);
        }

        public FakeHttpResponseMessage AddMacroExecutePlan(FakeHttpClient httpClient,
            AddExecutePlanArgs args)
        {
            // Creates an execute plan by PUTting the whole argument; the update below POSTs to the
            // same path.
            return httpClient.PutAsJsonAsync($"v2/box/executeplan?boxNo={args.BoxNo}",
                args);
        }

        public FakeHttpResponseMessage UpdateMacorExecutePlan(FakeHttpClient httpClient,
            UpdateExecutePlanArgs args)
        {
            // Updates an execute plan by POSTing the whole argument.
            return httpClient.PostAsJsonAsync($"v2/box/executeplan?boxNo={args.BoxNo}",
                args);
        }

        public FakeHttpResponseMessage RemoveMacroExecutePlan(FakeHttpClient httpClient,
            RemoveExecutePlanArgs args)
        {
            // Removes an execute plan by POSTing the whole argument to the del path.
            return httpClient.PostAsJsonAsync($"v2/box/executeplan/del?boxNo={args.BoxNo}",
                args);
        }

        public FakeHttpResponseMessage SyncMacroExecutePlan(FakeHttpClient httpClient,
            SyncMacroExecutePlanArgs args)
        {
            // Posts the whole argument to macro/sync, with the box number also in the query.
            return httpClient.PostAsJsonAsync($"v2/box/macro/sync?boxNo={args.BoxNo}",
                args);
        }

        public FakeHttpResponseMessage SyncAllMacroExecutePlan(FakeHttpClient httpClient, BoxArgs args)
        {
            // Publishes all macros by posting the BoxArgs itself as the body.
            return httpClient.PostAsJsonAsync($"v2/box/macro/publish?boxNo={args.BoxNo}", args);
        }

        public FakeHttpResponseMessage RemoveAllMacroAndExeutePlan(FakeHttpClient httpClient,
            BoxArgs args)
        {
            // Removes every macro and execute plan of the box with one DELETE, with BoxNo in the
            // query.
            return httpClient.DeleteAsync($"v2/box/macro?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage GetFeatures(FakeHttpClient httpClient)
        {
            // The only method here that takes nothing besides the client.
            return httpClient.GetAsync("feature/getFeatures");
        }

        public FakeHttpResponseMessage GetAddressTagResult(FakeHttpClient httpClient,
            BoxArgs args)
        {
            // Reads the address-tag result of one box by BoxNo.
            return httpClient.GetAsync($"v2/box/address/tag?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage GetSingleAddressTag(FakeHttpClient httpClient,
            GetSingleAddressTagArgs args)
        {
            // Posts the whole argument to fetch one address tag.
            return httpClient.PostAsJsonAsync($"v2/box/address/tag/single?boxNo={args.BoxNo}", args);
        }

        public FakeHttpResponseMessage AddAddressTag(FakeHttpClient httpClient,
            AddAddressTagArgs args)
        {
            // PUTs only AddressTags, not the whole argument.
            return httpClient.PutAsJsonAsync($"v2/box/address/tag?boxNo={args.BoxNo}", args.AddressTags);
        }

        public FakeHttpResponseMessage UpdateAddressTag(FakeHttpClient httpClient,
            UpdateAddressTagArgs args)
        {
            // POSTs only UpdateAddressTags to the same path used for creation.
            return httpClient.PostAsJsonAsync($"v2/box/address/tag?boxNo={args.BoxNo}",
                args.UpdateAddressTags);
        }

        public FakeHttpResponseMessage RemoveAddressTag(FakeHttpClient httpClient,
            RemoveAddressTagArgs args)
        {
            // Removes address tags by posting the whole argument to the del path.
            return httpClient.PostAsJsonAsync($"v2/box/address/tag/del?boxNo={args.BoxNo}", args);
        }

        public FakeHttpResponseMessage GetDeviceTagResultsByBox(FakeHttpClient httpClient, BoxArgs args)
        {
            // Lists all device tags of one box by BoxNo.
            return httpClient.GetAsync($"v2/box/devicetag/list/all/get?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage GetBoxSettingV2(FakeHttpClient httpClient,
            GetBoxSettingArgs args)
        {
            // Posts only BoxSettingTypes, which chooses the settings returned.
            return httpClient.PostAsJsonAsync($"v2/get/box/boxSettings?boxNo={args.BoxNo}",
                args.BoxSettingTypes);
        }

        public FakeHttpResponseMessage AddDeviceTagList(FakeHttpClient httpClient,
            AddDeviceTagArgs args)
        {
            // Creates device tags by PUTting AddDeviceTagDtos; the update below POSTs to the same
            // path.
            return httpClient.PutAsJsonAsync($"v2/box/device/tag/list?boxNo={args.BoxNo}", args.AddDeviceTagDtos);
        }

        public FakeHttpResponseMessage UpdateDeviceTagList(FakeHttpClient httpClient,
            UpdateDeviceTagArgs args)
        {
            // Updates device tags by POSTing UpdateDeviceTagDtos.
            return httpClient.PostAsJsonAsync($"v2/box/device/tag/list?boxNo={args.BoxNo}", args.UpdateDeviceTagDtos);
        }

        public FakeHttpResponseMessage RemoveDeviceTagList(FakeHttpClient httpClient,
            RemoveDeviceTagArgs args)
        {
            // Wraps Uids in an object with a single Uids member rather than posting the collection
            // bare.
            return httpClient.PostAsJsonAsync($"v2/box/device/tag/del/list?boxNo={args.BoxNo}", new
            {
                Uids = args.Uids
            });
        }

        public FakeHttpResponseMessage SyncDeviceTag(FakeHttpClient httpClient, BoxArgs args)
        {
            // Syncs device tags with a bodyless POST, with BoxNo in the query.
            return httpClient.PostAsync($"v2/box/device/tag/sync?boxNo={args.BoxNo}", null);
        }

        public FakeHttpResponseMessage UpdateBoxSetting(FakeHttpClient httpClient,
            SetItemEnabledArgs args)
        {
            // Posts only SetItemEnabledDtos to the settings path, separate from the get/ path read
            // by GetBoxSettingV2.
            return httpClient.PostAsJsonAsync($"v2/box/boxSettings?boxNo={args.BoxNo}",
                args.SetItemEnabledDtos);
        }

        public FakeHttpResponseMessage MqttSettings(FakeHttpClient httpClient,
            MqttSettingArgs args)
        {
            // Posts only MqttSetting; GetMqttSetting reads the same path with a GET.
            return httpClient.PostAsJsonAsync($"v2/box/mqttsetting?boxNo={args.BoxNo}",
                args.MqttSetting);
        }

        public FakeHttpResponseMessage GetMqttSetting(FakeHttpClient httpClient, BoxArgs args)
        {
            // Reads the MQTT setting of one box by BoxNo.
            return httpClient.GetAsync($"v2/box/mqttsetting?boxNo={args.BoxNo}");
        }

        public FakeHttpResponseMessage SyncDmonItemToMqtt(FakeHttpClient httpClient, BoxArgs args)
        {
            // Pushes monitor items to the MQTT setting with a bodyless POST.
            return httpClient.PostAsync($"v2/box/mqtt/dmonsetting?boxNo={args.BoxNo}", null);
        }

        public FakeHttpResponseMessage SyncAlarmItemToMqtt(FakeHttpClient httpClient, BoxArgs args)
        {
            // Pushes alarm items to the MQTT setting with a bodyless POST.
            return httpClient.PostAsync($"v2/box/mqtt/alarmsetting?boxNo={args.BoxNo}", null);
        }

        public FakeHttpResponseMessage GetBatchGroups(FakeHttpClient httpClient, object args)
        {
            // Lists control groups from a fixed path; the argument is ignored.
            return httpClient.GetAsync("v2/control/groups");
        }

        public FakeHttpResponseMessage GetBatchWriteValueLastRecord(FakeHttpClient httpClient, BatchWriteValueRecordRequest request)
        {
            // Posts the request object to fetch the last record of a batch write.
            return httpClient.PostAsJsonAsync("v2/control/group/write/record/last", request);
        }

        public FakeHttpResponseMessage BatchGroupWriteValue(FakeHttpClient httpClient, BatchControlWriteRequest request)
        {
            // Posts the request object to write values for a control group.
            return httpClient.PostAsJsonAsync("v2/control/group/write/value", request);
        }

        public FakeHttpResponseMessage BatchGroupWriteSingleValueAgain(FakeHttpClient httpClient, BatchControlWriteSingleItemRequest request)
        {
            // Retries a single batch write by its Uid in the path, with no body.
            return httpClient.PostAsync($"v2/batch/{request.Uid}/write/value/again", null);
        }

        /// <summary>
        /// Typed overload, chosen when the argument's compile-time type is
        /// IList&lt;MultiWriteValueRequest&gt; or a List&lt;MultiWriteValueRequest&gt;, which
        /// converts to it implicitly. It posts to v2/multi/write/value, not the v2/box/ path of the
        /// object overload.
        /// </summary>
        public FakeHttpResponseMessage MultiWriteValue(FakeHttpClient httpClient, IList<MultiWriteValueRequest> requests)
        {
            return httpClient.PostAsJsonAsync("v2/multi/write/value", requests);
        }

        public FakeHttpResponseMessage MultiWriteValueAgain(FakeHttpClient httpClient, MultiWriteValueAgainRequest request)
        {
            // Posts the request object to repeat an earlier multi-value write.
            return httpClient.PostAsJsonAsync("v2/multi/write/value/again", request);
        }

        public FakeHttpResponseMessage MultiWriteValueLog(FakeHttpClient httpClient, int requestId)
        {
            // requestId is an int placed in the path; 17 gives v2/multi/17/write/value/log.
            return httpClient.GetAsync($"v2/multi/{requestId}/write/value/log");
        }

    }
}
