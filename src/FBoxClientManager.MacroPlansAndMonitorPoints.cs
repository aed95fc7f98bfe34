/*
 * Sends macro execution plan and data monitor group and point operations to a box server, one
 * async method per operation on the partial manager class. Every method follows the same path. It
 * rejects null args, resolves the box entity from args.BoxNo and picks a server accessor by the
 * entity's ApiUrl. It then sends the request with the entity's CurrentSessionId and turns selected
 * status codes into domain exceptions before EnsureSuccessStatusCode throws for any other
 * non-success code. The box entity is the only shared input: it supplies the address and the
 * session, and for four methods the BoxUid placed in the body. Methods that return data read the
 * body with ReadAsAsync only after every status check passes, and the two list readers patch the
 * returned items before handing them back.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Collections.Generic;
using ObbeNia.NetHttp;
using ObbeNia.Contract;
using Microsoft.Extensions.Logging;


namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager
    {
        /// <summary>
        /// 移除宏指令执行计划
        /// </summary>
        /// <param name="args"></param>
        public async Task RemoveExecutePlan(RemoveExecutePlanArgs args)
        {
            // Null args fail fast, before any lookup or request, so the ArgumentNullException
            // names the caller's parameter instead of surfacing later as a null dereference on
            // args.BoxNo.
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // Resolves the box by BoxNo. The entity supplies both the server address (ApiUrl) and
            // the session id the request must carry, so this await has to finish before an
            // accessor can be chosen.
            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);

            // When no accessor is found for the entity's ApiUrl, this throws an
            // ArgumentNullException named accessor, and no request is sent.
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // The typed call sends args unchanged together with CurrentSessionId. The status
            // checks that follow run in a fixed order and each throws, so at most one applies.
            var response = await accessor.CallServerTyped(_boxProcessHelper.RemoveMacroExecutePlan, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            // A 404 is reported as the box server not supporting this operation, giving
            // BoxServerUnSupportException instead of a generic HTTP error.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // For 400, the error code is read from the response and parsed into the ErrorCode
                // enum. Its description becomes the BoxException message, tagged with the BoxNo.
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            // The raw 429 is compared as an int and becomes a plain Exception carrying the
            // AccessFrequencyFast description, so a caller that catches only BoxException will not
            // catch it.
            if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            // Any other non-2xx code, such as 401 or 500, reaches EnsureSuccessStatusCode and
            // surfaces as HttpRequestException. A 2xx returns without reading the body.
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// 宏指令执行计划同步
        /// </summary>
        /// <param name="args"></param>
        public async Task SyncMacroExecutePlan(SyncMacroExecutePlanArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);

            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // Same checks in the same order as RemoveExecutePlan; only the endpoint taken from
            // _boxProcessHelper and the argument type differ.
            var response = await accessor.CallServerTyped(_boxProcessHelper.SyncMacroExecutePlan, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();
        }


        /// <summary>
        /// 重新同步所有的宏计划
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task SyncAllMacroExecutePlan(BoxArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // As in the other macro methods, the entity is fetched first because the accessor is
            // chosen by the entity's ApiUrl.
            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);

            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // Only BoxArgs is sent, so no individual plan is named in the request.
            var response = await accessor.CallServerTyped(_boxProcessHelper.SyncAllMacroExecutePlan, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();
        }


        /// <summary>
        /// 删除所有的宏指令和执行计划，留下系统宏指令
        /// </summary>
        public async Task RemoveAllMacroAndExeutePlan(BoxArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);

            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // One request covers the whole removal; its outcome is judged only by the status code,
            // since no body is read.
            var response = await accessor.CallServerTyped(_boxProcessHelper.RemoveAllMacroAndExeutePlan, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// 添加数据监控点分组
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task<long> AddDataMonitorGroup(AddDataMonitorGroupArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Awaited before the payload is built because the body's BoxUid comes from the entity,
            // not from args.
            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            // The anonymous object's member names are Name and BoxUid, so the box is addressed by
            // the uid resolved above rather than by BoxNo.
            var payload = new
            {
                args.Name,
                cacheObj.BoxUid
            };

            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // This path uses CallServer with the built payload, not CallServerTyped, and maps only
            // 409 itself. A 400, 404 or 429 here reaches EnsureSuccessStatusCode as
            // HttpRequestException.
            var response = await accessor.CallServer(_boxProcessHelper.AddDMonDefGroup, payload, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                throw new BoxException(args.BoxNo, "Box monitor group name already exists.");
            }

            response.EnsureSuccessStatusCode();

            // The body is read as a long only after a success code, and that value is returned
            // unchanged.
            return await response.Content.ReadAsAsync<long>()
                .ConfigureAwait(false);
        }


        /// <summary>
        /// 更新数据监控点分组
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task UpdateDataMonitorGroup(UpdateDataMonitorGroupArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            // Uid from args and BoxUid from the entity travel with Name in one anonymous body.
            var payload = new
            {
                args.Name,
                cacheObj.BoxUid,
                args.Uid
            };

            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            var response = await accessor.CallServer(_boxProcessHelper.UpdateDefGroup, payload, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            // Both 404 and 409 become BoxMonitorGroupException carrying args.Uid, so a handler can
            // tell which group failed. 404 reads as a missing group, 409 as a duplicate name.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxMonitorGroupException(args.BoxNo, args.Uid, "Box monitor group not found.");
            }

            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                throw new BoxMonitorGroupException(args.BoxNo, args.Uid, "Box monitor group name already exists.");
            }

            response.EnsureSuccessStatusCode();
        }


        /// <summary>
        /// 删除数据监控点分组
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task RemoveDataMonitorGroup(RemoveDataMonitorGroupArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // args is passed straight to CallServer, unlike the add and update group methods,
            // which build a payload with BoxUid.
            var response = await accessor.CallServer(_boxProcessHelper.RemoveDefGroup, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            // Here a missing group is signalled by 304 NotModified. 406 NotAcceptable, per its
            // message, means at least one group must remain. Both throw BoxMonitorGroupException
            // with GroupUid.
            if (response.StatusCode == HttpStatusCode.NotModified)
            {
                throw new BoxMonitorGroupException(args.BoxNo, args.GroupUid, "Box monitor group not found.");
            }

            if (response.StatusCode == HttpStatusCode.NotAcceptable)
            {
                throw new BoxMonitorGroupException(args.BoxNo, args.GroupUid, "Theer should be at least one box monitor group.");
            }

            // 304 is not a 2xx code, so without the check above EnsureSuccessStatusCode would
            // throw a generic HttpRequestException instead.
            response.EnsureSuccessStatusCode();
        }


        /// <summary>
        /// 添加数据监控点 
        /// </summary>
        /// <param name="args"></param>
        /// <returns> return the monitor uid</returns>
        public async Task<long> AddDataMonitorPoint(AddDataMonitorDefinitionArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            // The dead zone may not carry more decimal places than FracDigits allows. If
            // GetDecimalPlaces reports 3 for DeadZone and FracDigits is 2, then 3 > 2 throws
            // before anything is sent; equal counts pass. GetBoxEntity runs first, so a failing
            // box lookup is reported before this check.
            if (args.DeadZone.GetDecimalPlaces() > args.FracDigits)
            {
                throw new Exception("The dead zone decimal digit is greater than the set decimal digit.");
            }

            // Every field comes from args except BoxUid, which stands in for BoxNo. UpdateInterval
            // is not part of the add body.
            var payload = new
            {
                cacheObj.BoxUid,
                args.ServiceId,
                args.PortNo,
                args.StationNo,
                args.DeviceId,
                args.RegId,
                args.MainAddress,
                args.SubAddress,
                args.SubIndex,
                args.RegWidth,
                args.DataType,
                args.PrivilegeType,
                args.DMonGroupUid,
                args.Name,
                args.Desc,
                args.IntDigits,
                args.FracDigits,
                args.DeadZone,
                args.TrafficSaving,
                args.Unit
            };

            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            var response = await accessor.CallServer(_boxProcessHelper.AddDataMonitorDef, payload, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            // 450, 451 and 452 are custom codes cast to HttpStatusCode. They map to a missing
            // device, register and monitor group, and each exception carries the id that was sent.
            if (response.StatusCode == (HttpStatusCode)450)
            {
                throw new DeviceException(args.BoxNo, args.DeviceId, "Device not found.");
            }

            if (response.StatusCode == (HttpStatusCode)451)
            {
                throw new RegisterException(args.BoxNo, args.RegId, "Register not found.");
            }

            if (response.StatusCode == (HttpStatusCode)452)
            {
                throw new BoxMonitorGroupException(args.BoxNo, args.DMonGroupUid, "Box monitor group not found.");
            }

            // 409 means a point with this Name already exists. 425 is reported as the box being
            // offline.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                throw new BoxMonitorPointException(args.BoxNo, args.Name,  "Monitor name already exists.");
            }

            if (response.StatusCode == (HttpStatusCode)425)
            {
                throw new BoxException(args.BoxNo,"Box is offine");
            }
            // Codes not matched above, including 400, 404 and 429, reach this call and surface as
            // HttpRequestException.
            response.EnsureSuccessStatusCode();
            // The long read from a success body is returned as the point's uid.
            return await response.Content.ReadAsAsync<long>()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// 批量添加数据监控信息
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task<IList<long>> AddDataMonitorPointV2(AddDmonsArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // The whole batch goes in one typed request. Unlike the single-point add, there is no
            // local dead-zone check and no 404 mapping, so a 404 surfaces from
            // EnsureSuccessStatusCode.
            var response = await accessor.CallServerTyped(_boxProcessHelper.AddDataMonitorDefV2, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();

            // The reply is read as a list of longs. Its length is not compared with the number of
            // points sent.
            return await response.Content.ReadAsAsync<IList<long>>()
                .ConfigureAwait(false);
        }


        /// <summary>
        /// 批量更新数据监控信息
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task UpdateDataMonitorPointV2(UpdateDmonArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }


            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // The batch update shares the 400 and 429 handling of the other V2 calls and reads no
            // body on success.
            var response = await accessor.CallServerTyped(_boxProcessHelper.UpdateDataMonitorDefV2, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();
           
        }


        /// <summary>
        /// 删除数据监控信息
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task RemoveDataMonitorPointV2(RemoveDataMonDefArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // The entity lookup precedes the accessor because the accessor depends on the entity's
            // ApiUrl.
            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // Uses the DeleteDataMonitorDefV2 endpoint. A 2xx completes without reading the body.
            var response = await accessor.CallServerTyped(_boxProcessHelper.DeleteDataMonitorDefV2, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// 获取盒子中的监控组以及监控点信息--By GroupId
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task<IList<BoxDMonGroupsDtoV2>> GetDmonGroupDmonsV2(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);


            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // Only the box args are sent; no group id goes in this request.
            var response = await accessor.CallServerTyped(_boxProcessHelper.GetDmonGroupDmonsV2, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();

            // The deserialised groups are patched in place before return, so each item also
            // carries its parent group's Name and Id.
            var groups = await response.Content.ReadAsAsync<IList<BoxDMonGroupsDtoV2>>()
                .ConfigureAwait(false);

            foreach (var group in groups)
            {
                foreach (var dmonItem in group.Items)
                {
                    // When an item has a DeviceTagMapper, the mapper's Name is overwritten with
                    // the item's TagName; items without a mapper are left as they are. For
                    // example, TagName "T1" with a mapper named "x" leaves the mapper named "T1".
                    if (dmonItem.DeviceTagMapper != null)
                    {
                        dmonItem.DeviceTagMapper.Name = dmonItem.TagName;
                    }
                    // Copying the group identity onto each item lets callers flatten all groups
                    // into one list without losing which group a point belongs to.
                    dmonItem.GroupName = group.Name;
                    dmonItem.GroupId = group.Id;
                }
            }
            return groups;
        }

        /// <summary>
        /// 通过DmonId[] 获取监控点信息
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task<IList<DmonItemDtoV2>> GetSomeDmonsV2(GetSomeDmonItemsArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);


            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // The ids to fetch travel in args. The reply is a flat list with no group wrapper, so
            // only the tag-name copy below is applied, and GroupName and GroupId are not set here.
            var response = await accessor.CallServerTyped(_boxProcessHelper.GetSomeDmonsV2, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();

            var dmonItems = await response.Content.ReadAsAsync<IList<DmonItemDtoV2>>()
                .ConfigureAwait(false);

            foreach (var dmonItem in dmonItems)
            {
                // Same TagName-to-DeviceTagMapper.Name copy as in GetDmonGroupDmonsV2, so items
                // from both readers look alike.
                if (dmonItem.DeviceTagMapper != null)
                {
                    dmonItem.DeviceTagMapper.Name = dmonItem.TagName;
                }
            }
            return dmonItems;
        }

        /// <summary>
        /// 获取监控点的数据源Id
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task<int> GetDmonDataSouceId(GetDmonDataSourceIdArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // Shares the V2 400 and 429 mapping; any other failure code surfaces from
            // EnsureSuccessStatusCode.
            var response = await accessor.CallServerTyped(_boxProcessHelper.GetDmonDataSourceId, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();
            // The success body is read as a single int and returned unchanged.
            return await response.Content.ReadAsAsync<int>().ConfigureAwait(false);
        }

        /// <summary>
        /// 更新数据监控点
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task UpdateDataMonitorPoint(UpdateDataMonitorDefinitionArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // Same dead-zone rule as the add path: more decimal places in DeadZone than FracDigits
            // throws before the request is built.
            if (args.DeadZone.GetDecimalPlaces() > args.FracDigits)
            {
                throw new Exception("The dead zone decimal digit is greater than the set decimal digit.");
            }

            // This body is the add body plus DMonUid, which names the point to change, and
            // UpdateInterval.
            var payload = new
            {
                cacheObj.BoxUid,
                args.DMonUid,
                args.ServiceId,
                args.PortNo,
                args.StationNo,
                args.DeviceId,
                args.RegId,
                args.MainAddress,
                args.SubAddress,
                args.SubIndex,
                args.RegWidth,
                args.DataType,
                args.UpdateInterval,
                args.PrivilegeType,
                args.DMonGroupUid,
                args.Name,
                args.Desc,
                args.IntDigits,
                args.FracDigits,
                args.DeadZone,
                args.TrafficSaving,
                args.Unit
            };

            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            var response = await accessor.CallServer(_boxProcessHelper.UpdateDataMonitorDef, payload, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            // 404 means a missing point and 406 a box number mismatch. Unlike the add path, there
            // is no 452 or 409 mapping, so a missing group or a duplicate name reaches
            // EnsureSuccessStatusCode.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxMonitorPointException(args.BoxNo, args.DMonUid, "Monitor definition point is not found.");
            }

            if (response.StatusCode == HttpStatusCode.NotAcceptable)
            {
                throw new BoxException(args.BoxNo, "Box no is not match.");
            }

            if (response.StatusCode == (HttpStatusCode)450)
            {
                throw new DeviceException(args.BoxNo, args.DeviceId,"Device not found.");
            }

            if (response.StatusCode == (HttpStatusCode)451)
            {
                throw new RegisterException(args.BoxNo, args.RegId,"Register not found.");
            }

            // 551 becomes a BoxMonitorPointException keyed by args.Name rather than by DMonUid.
            // 551 is outside 2xx and would otherwise fall to EnsureSuccessStatusCode.
            if (response.StatusCode == (HttpStatusCode)551)
            {
                throw new BoxMonitorPointException(args.BoxNo, args.Name,"Add box monitor failed.");
            }

            if (response.StatusCode == (HttpStatusCode)425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }

            response.EnsureSuccessStatusCode();
        }


        #region func not api

        /// <summary>
        /// 删除数据监控点
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public async Task RemoveDataMonitorPoint(RemoveDataMonitorDefinitionArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var cacheObj = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(cacheObj.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            // args is sent directly. 404 maps to BoxMonitorPointException with args.Uid and 425 to
            // the offline BoxException; 400 and 429 have no mapping here.
            var response = await accessor.CallServer(_boxProcessHelper.RemoveDataMonitorDef, args, cacheObj.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxMonitorPointException(args.BoxNo, args.Uid,"data monitor not found");
            }
            if (response.StatusCode == (HttpStatusCode)425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            response.EnsureSuccessStatusCode();
        }


        #endregion
    }



}
