/*
 * Turns push notifications about data monitor values, box connection states and alarm trigger,
 * recover and confirm into this manager's public events. It also offers async calls that read and
 * change address tags, alarm events and alarm definitions on a box server. For each incoming item,
 * the box number is looked up first in _fBoxCacheManager by box uid, and GetBoxNo is called only
 * when the cache has no entry. Items whose box number stays null or empty are not passed on. Every
 * server call first resolves the box with GetBoxEntity, then picks an accessor through
 * GetBoxServerAccessor, sends the box's CurrentSessionId, and maps specific HTTP status codes to
 * typed exceptions before reading JSON.
 */
using ObbeNia.Contract;
using ObbeNia.NetHttp;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Nito.AsyncEx.Synchronous;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        /// <summary>
        /// Builds one DataMonitorValueChangedArgs per DMonList entry by copying uid, value, name,
        /// group, timestamp and status. It then resolves BoxNo for each entry. A null DMonList
        /// raises nothing, but a non-null list always raises DataMonitorValueChanged, even with an
        /// empty array.
        /// </summary>
        private void ClientDMonUpdateValueEventCore(UpdateMonitorValueSignalRArgs e)
        {
            if (e.DMonList != null)
            {
                List<DataMonitorValueChangedArgs> changedValues = new List<DataMonitorValueChangedArgs>();
                foreach (var item in e.DMonList)
                {
                    var changedValue = new DataMonitorValueChangedArgs();
                    changedValue.Uid = item.DMonUid;
                    changedValue.Value = item.Value;
                    changedValue.Name = item.Name;
                    changedValue.GroupName = item.GroupName;
                    changedValue.Timestamp = item.Timestamp;

                    //过滤数据采集项是本程序中的
                    var entity = _fBoxCacheManager.GetFBoxEntityByBoxUid(item.BoxUid);
                    if (entity != null)
                    {
                        changedValue.BoxNo = entity.BoxNo;
                    }
                    else
                    {
                        //从FBox云生服务器获取数据
                        try
                        {
                            // A failed lookup is logged at trace level and swallowed, so one
                            // unknown box cannot stop the other items in the batch. Its BoxNo
                            // stays unset, and the final filter drops it.
                            changedValue.BoxNo = GetBoxNo(item.BoxUid);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogTrace(ex.ToString());
                        }
                    }
                    // BoxId is copied whether or not BoxNo was resolved, so forwarded items carry
                    // both identifiers.
                    changedValue.BoxId = item.BoxUid;
                    changedValue.Status = item.Status;
                    changedValues.Add(changedValue);
                }
                // Only items with a non-empty BoxNo go out, with a null sender. For example, three
                // items where one hits the cache, one resolves through GetBoxNo and one throws
                // give an array of two.
                DataMonitorValueChanged?.Invoke(null, changedValues.Where(x => !string.IsNullOrEmpty(x.BoxNo)).ToArray());
            }
        }

        /// <summary>
        /// Forwards the multi-write results unchanged and replaces the sender with null, as the
        /// other handlers do.
        /// </summary>
        private void MultiWriteValueEvent(object sender,IList<MultiWriteDmonValueResultDto> e)
        {
            MultiWriteResultChanged?.Invoke(null, e);
        }

        /// <summary>
        /// Adapter that drops the sender so the Core method holds all the logic.
        /// </summary>
        private void ClientDMonUpdateValueEvent(object sender, UpdateMonitorValueSignalRArgs e)
        {
            ClientDMonUpdateValueEventCore(e);
        }

        /// <summary>
        /// Writes BoxNo straight into the incoming BoxConnectionStateItem objects, so the caller's
        /// list is changed in place. The list must not be null, because foreach reads it directly.
        /// </summary>
        private void Client_BoxConnectionStateItemEventCore(IList<BoxConnectionStateItem> e)
        {
            foreach (var item in e)
            {
                var entity = _fBoxCacheManager.GetFBoxEntityByBoxUid(item.BoxUid);

                if (entity != null)
                {
                    item.BoxNo = entity.BoxNo;
                    // A cache hit skips the remote lookup for this item.
                    continue;
                }

                //从FBox云生服务器获取数据
                try
                {
                    // On failure, BoxNo keeps the value it arrived with and the exception is only
                    // traced. The filters below then decide whether the item survives.
                    item.BoxNo = GetBoxNo(item.BoxUid);
                }
                catch (Exception ex)
                {
                    _logger.LogTrace(ex.ToString());
                }
            }

            // The same non-empty BoxNo filter runs once for each consumer, so the cache update and
            // both events see the same set of items. The cache is updated before either event is
            // raised.
            _fBoxCacheManager.UpdateState(e.Where(x => !string.IsNullOrEmpty(x.BoxNo)).ToArray());
            BoxConnectStateChanged?.Invoke(null, e.Where(x => !string.IsNullOrEmpty(x.BoxNo)).ToArray());
            // The second event gets a reduced projection holding only the box number and the new
            // state for each resolved item.
            BoxsConnectStateChanged?.Invoke(null, e.Where(x => !string.IsNullOrEmpty(x.BoxNo)).Select(x => new BoxStateEntity { BoxNo = x.BoxNo, State = x.NewState }).ToArray());
        }

        private void Client_BoxConnectionStateItemEvent(object sender, IList<BoxConnectionStateItem> e)
        {
            Client_BoxConnectionStateItemEventCore(e);
        }

        /// <summary>
        /// Maps each alarm in AlarmList to an AlarmRecoverDefinitonArgs, keeping only alarms whose
        /// box number could be resolved. AlarmRecoverd is raised only when at least one alarm
        /// survived. A null AlarmList raises nothing.
        /// </summary>
        private void ClientAlarmRecoverEventCore(AlarmRecoverValueSignalArgs e)
        {
            if (e.AlarmList != null)
            {
                var recoveredAlarms = new List<AlarmRecoverDefinitonArgs>();

                foreach (var item in e.AlarmList)
                {
                    //过滤数据采集项是本程序中的
                    var entity = _fBoxCacheManager.GetFBoxEntityByBoxUid(item.BoxId);

                    // Starts empty so that a cache miss followed by a failed remote lookup leaves
                    // it empty and skips the alarm.
                    string boxNo = string.Empty;
                    if (entity != null)
                    {
                        boxNo = entity.BoxNo;
                    }
                    else
                    {
                        //从FBox云生服务器获取数据
                        try
                        {
                            boxNo = GetBoxNo(item.BoxId);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogTrace(ex.ToString());
                        }
                    }

                    if (!string.IsNullOrEmpty(boxNo))
                    {
                        var newItem = new AlarmRecoverDefinitonArgs()
                        {
                            Uid = item.AlarmDefUid,
                            Value = item.Value,
                            BoxNo = boxNo,
                            Name = item.Name,
                            BoxId = item.BoxId,
                            Message = item.Message,

                            Timestamp = item.Timestamp
                        };

                        recoveredAlarms.Add(newItem);
                    }
                }

                // No event is raised for a batch in which no box could be resolved.
                if (recoveredAlarms.Any())
                {
                    AlarmRecoverd?.Invoke(null, recoveredAlarms);
                }
            }
        }

        private void ClientAlarmRecoverEvent(object sender, AlarmRecoverValueSignalArgs e)
        {
            ClientAlarmRecoverEventCore(e);
        }

        /// <summary>
        /// Works the same way as the recover handler but also carries the alarm Status into
        /// AlarmTriggerDefinitionArgs. AlarmTriggered is raised only for a non-empty result.
        /// </summary>
        private void ClientAlarmTriggerEventCore(AlarmTriggerValueSignalArgs e)
        {
            if (e.AlarmList != null)
            {
                var triggeredAlarms = new List<AlarmTriggerDefinitionArgs>();

                foreach (var item in e.AlarmList)
                {
                    //过滤数据采集项是本程序中的
                    var entity = _fBoxCacheManager.GetFBoxEntityByBoxUid(item.BoxId);

                    string boxNo = string.Empty;
                    if (entity != null)
                    {
                        boxNo = entity.BoxNo;
                    }
                    else
                    {
                        //从FBox云生服务器获取数据
                        try
                        {
                            // Remote fallback for boxes missing from the cache; exceptions are
                            // traced and the alarm is dropped.
                            boxNo = GetBoxNo(item.BoxId);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogTrace(ex.ToString());
                        }
                    }

                    if (!string.IsNullOrEmpty(boxNo))
                    {
                        var newItem = new AlarmTriggerDefinitionArgs()
                        {
                            Uid = item.AlarmDefUid,
                            Value = item.Value,
                            Status = item.Status,
                            Name = item.Name,
                            BoxNo = boxNo,
                            BoxId = item.BoxId,
                            Message = item.Message,

                            Timestamp = item.Timestamp
                        };

                        triggeredAlarms.Add(newItem);
                    }
                }

                // If two of three triggered alarms resolve, AlarmTriggered receives a list of two.
                // If none resolve, it is not raised at all.
                if (triggeredAlarms.Any())
                {
                    AlarmTriggered?.Invoke(null, triggeredAlarms);
                }
            }
        }

        private void ClientAlarmTriggerEvent(object sender, AlarmTriggerValueSignalArgs e)
        {
            ClientAlarmTriggerEventCore(e);
        }

        private void Client_AlarmConfirmEvent(object sender, AlarmConfirmValueSignalArgs e)
        {
            Client_AlarmConfirmEventCore(e);
        }

        /// <summary>
        /// Same resolve-and-filter steps as trigger and recover. No Timestamp or Status is copied
        /// into AlarmConfirmDefinitonArgs, only uid, value, name, box number, box id and message.
        /// </summary>
        private void Client_AlarmConfirmEventCore(AlarmConfirmValueSignalArgs e)
        {
            if (e.AlarmList != null)
            {
                var confirmedAlarms = new List<AlarmConfirmDefinitonArgs>();

                foreach (var item in e.AlarmList)
                {
                    //过滤数据采集项是本程序中的
                    var entity = _fBoxCacheManager.GetFBoxEntityByBoxUid(item.BoxId);

                    string boxNo = string.Empty;
                    if (entity != null)
                    {
                        boxNo = entity.BoxNo;
                    }
                    else
                    {
                        //从FBox云生服务器获取数据
                        try
                        {
                            // Box numbers that cannot be fetched are logged and the confirmation
                            // is skipped.
                            boxNo = GetBoxNo(item.BoxId);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogTrace(ex.ToString());
                        }
                    }

                    if (!string.IsNullOrEmpty(boxNo))
                    {
                        var newItem = new AlarmConfirmDefinitonArgs()
                        {
                            Uid = item.AlarmDefUid,
                            Value = item.Value,
                            Name = item.Name,
                            BoxNo = boxNo,
                            BoxId = item.BoxId,
                            Message = item.Message,
                        };

                        confirmedAlarms.Add(newItem);
                    }
                }

                if (confirmedAlarms.Any())
                {
                    AlarmConfirmed?.Invoke(null, confirmedAlarms);
                }
            }
        }

        #region private method

        /// <summary>
        /// Chooses the accessor under _boxServerAccessorsLock. When _csUrl is null or empty, the
        /// key is the box's own apiUrl. Otherwise every box shares the accessor stored under
        /// _csUrl, and apiUrl is ignored. A stored null value causes ArgumentNullException.
        /// </summary>
        private BoxServerAccessor GetBoxServerAccessor(string apiUrl)
        {
            BoxServerAccessor accessor;

            if (string.IsNullOrEmpty(_csUrl))
            {
                // Only the read of the shared collection is locked; the null check runs outside
                // the lock on the value already read.
                lock (_boxServerAccessorsLock)
                {
                    accessor = _boxServerAccessors[apiUrl];
                }

                if (accessor == null)
                {
                    throw new ArgumentNullException("accessor");
                }
            }
            else
            {
                lock (_boxServerAccessorsLock)
                {
                    accessor = _boxServerAccessors[_csUrl];
                }

                if (accessor == null)
                {
                    throw new ArgumentNullException("accessor");
                }
            }

            return accessor;
        }

        #endregion private method

        #region handle HttpService directly

        /// <summary>
        /// Reads the address tag results of one box. The status mapping is shared by the address
        /// tag methods here: 400 becomes a BoxException with the description of the ErrorCode
        /// parsed from the response, and 429 becomes a plain Exception with the AccessFrequencyFast
        /// description. Any other non-success status throws from EnsureSuccessStatusCode.
        /// </summary>
        public async Task<IList<AddressTagResult>> GetAddressTagResults(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // The resolved box supplies the ApiUrl that selects the accessor and the session id
            // sent with the request.
            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            // The request carries the caller's args object unchanged, together with the box's
            // current session.
            var response = await accessor.CallServerTyped(_boxProcessHelper.GetAddressTagResult, args, box.CurrentSessionId)
                .ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // The error code text comes from the response and is parsed into ErrorCode, so the
                // exception message is that code's description rather than raw server text.
                var errorCode = HttpResponseMessageExtension.ResponseMessageErrorCode(response).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            else if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            // Reached only for statuses other than 400 and 429, so a success falls through to JSON
            // reading and anything else throws.
            response.EnsureSuccessStatusCode();

            //返回JSON
            return await response.Content.ReadAsAsync<IList<AddressTagResult>>().ConfigureAwait(false);
        }

        /// <summary>
        /// Same flow and status mapping as the multi-tag query, but the body is read as a single
        /// AddressTagResult.
        /// </summary>
        public async Task<AddressTagResult> GetSingleAddressTagResult(GetSingleAddressTagArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            var response = await accessor
                .CallServerTyped(_boxProcessHelper.GetSingleAddressTag, args, box.CurrentSessionId)
                .ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = HttpResponseMessageExtension.ResponseMessageErrorCode(response).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            else if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();

            //返回JSON
            return await response.Content.ReadAsAsync<AddressTagResult>().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds address tags and returns the list of longs read from the response body. The same
        /// 400 and 429 mapping applies.
        /// </summary>
        public async Task<IList<long>> AddAddressTag(AddAddressTagArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            var response = await accessor.CallServerTyped(_boxProcessHelper.AddAddressTag, args, box.CurrentSessionId)
                .ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = HttpResponseMessageExtension.ResponseMessageErrorCode(response).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            else if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();

            //返回JSON
            return await response.Content.ReadAsAsync<IList<long>>().ConfigureAwait(false);
        }

        /// <summary>
        /// Updates address tags. No body is read, so the task completes once the status is a
        /// success, and fails with the same 400 and 429 mapping otherwise.
        /// </summary>
        public async Task UpdateAddressTag(UpdateAddressTagArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            var response = await accessor
                .CallServerTyped(_boxProcessHelper.UpdateAddressTag, args, box.CurrentSessionId)
                .ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = HttpResponseMessageExtension.ResponseMessageErrorCode(response).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            else if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Removes address tags using the same accessor, session and status handling as the update;
        /// it returns nothing on success.
        /// </summary>
        public async Task RemoveAddressTag(RemoveAddressTagArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            var response = await accessor
                .CallServerTyped(_boxProcessHelper.RemoveAddressTag, args, box.CurrentSessionId)
                .ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = HttpResponseMessageExtension.ResponseMessageErrorCode(response).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            else if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Queries alarm events by building GetAlamrEventArgs from the box's own BoxNo and BoxUid
        /// plus the query's time range, limit, name and code. There is no separate 429 branch here.
        /// </summary>
        public async Task<IList<AlarmEvent>> GetAlarmEvents(AlarmEventQuery args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            //id方式得到报警
            var response = await accessor.CallServer(_boxProcessHelper.GetAlarmEventList,
                new GetAlamrEventArgs(box.BoxNo, box.BoxUid, args.BeginTime, args.EndTime, args.Limit, args.Name, args.Code), box.CurrentSessionId)
                .ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {

                // A 400 response first logs the query fields, the response headers and the reason
                // phrase at debug level.
                _logger.LogDebug($"{nameof(GetAlarmEvents)}{response.StatusCode}:{args.BoxNo},{args.BeginTime},{args.Code},{args.EndTime},{args.Limit},{args.Name}");
                _logger.LogDebug("response http header:"+string.Join(",",response.Headers));
                _logger.LogDebug(response.ReasonPhrase);
                
                var errorCodeText = HttpResponseMessageExtension.ResponseMessageErrorCode(response);
                // A BoxException is thrown only when the response carries error code text. With
                // empty text the 400 falls through to EnsureSuccessStatusCode, which throws
                // instead.
                if (!string.IsNullOrEmpty(errorCodeText))
                {
                    var errorCode = errorCodeText.ParseEnum<ErrorCode>();
                    throw new BoxException(args.BoxNo, errorCode.ToDescription());
                }
            }

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<IList<AlarmEvent>>().ConfigureAwait(false);
        }

        /// <summary>
        /// Queries alarm events by the ids, time range and limit in the query. The box is used only
        /// to choose the accessor and session. A 400 always becomes a BoxException, and there is no
        /// 429 branch.
        /// </summary>
        public async Task<IList<AlarmEvent>> GetAlarmEvents2(AlarmEventQuery2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            var response = await accessor.CallServer(_boxProcessHelper.GetAlarmV2Q2,
                    new GetAlarmV2Q2Args(args.Ids, args.BeginTime, args.EndTime, args.Limit), box.CurrentSessionId)
                .ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = HttpResponseMessageExtension.ResponseMessageErrorCode(response).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<IList<AlarmEvent>>().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds an alarm definition and returns the long read from the body. Custom statuses are
        /// mapped as follows: 450 device, 451 register, 452 alarm group, each to its own exception
        /// type, and 425 to a BoxException for an offline box.
        /// </summary>
        public async Task<long> AddAlarmDefiniton(AddAlarmDefinitonArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            // Overwrites the caller's BoxId with the resolved box uid before sending, so the args
            // object is changed after the call.
            args.BoxId = box.BoxUid;

            var response = await accessor.CallServer(_boxProcessHelper.AddAlarmDef, args, box.CurrentSessionId).ConfigureAwait(false);

            // Each custom status throws an exception typed for the missing entity, so callers can
            // tell a missing device, register or alarm group apart.
            if (response.StatusCode == (HttpStatusCode)450)
            {
                throw new DeviceException(args.BoxNo, args.DeviceId, "Device not found.");
            }
            else if (response.StatusCode == (HttpStatusCode)451)
            {
                throw new RegisterException(args.BoxNo, args.RegId, "Register not found.");
            }
            else if (response.StatusCode == (HttpStatusCode)452)
            {
                throw new AlarmGroupException(args.BoxNo, args.AlarmGroupUid, "Box alarm group is not found.");
            }
            else if (response.StatusCode == (HttpStatusCode)425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }

            response.EnsureSuccessStatusCode();

            //返回JSON
            return await response.Content.ReadAsAsync<long>().ConfigureAwait(false);
        }

        /// <summary>
        /// Updates an alarm definition after stamping args.BoxId with the resolved box uid. 404
        /// means the definition itself is missing; 452, 450, 451 and 425 map to the same exceptions
        /// as when adding.
        /// </summary>
        public async Task UpdateAlarmDefinition(UpdateAlarmDefinitonArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            args.BoxId = box.BoxUid;

            var response = await accessor.CallServer(_boxProcessHelper.UpdateAlarmDef, args, box.CurrentSessionId).ConfigureAwait(false);

            // 404 is checked first and is the only status that produces an
            // AlarmDefinitionException carrying the definition uid.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new AlarmDefinitionException(args.BoxNo, args.AlarmDefUid, "Box alarm definition item not found.");
            }
            else if (response.StatusCode == (HttpStatusCode)452)
            {
                throw new AlarmGroupException(args.BoxNo, args.AlarmGroupUid, "Box alarm group is not found.");
            }
            else if (response.StatusCode == (HttpStatusCode)450)
            {
                throw new DeviceException(args.BoxNo, args.DeviceId, "Device not found.");
            }
            else if (response.StatusCode == (HttpStatusCode)451)
            {
                throw new RegisterException(args.BoxNo, args.RegId, "Register not found.");
            }
            else if (response.StatusCode == (HttpStatusCode)425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Removes an alarm definition. Unlike add and update, it does not set args.BoxId. 404
        /// means the definition is missing, 406 means the box is missing, and 425 means the box is
        /// offline.
        /// </summary>
        public async Task RemoveAlarmDefinition(RemoveAlarmDefinitionArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            var response = await accessor.CallServer(_boxProcessHelper.RemoveAlarmDef, args, box.CurrentSessionId).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new AlarmDefinitionException(args.BoxNo, args.AlarmDefUid, "Box alarm definition item not found.");
            }
            else if (response.StatusCode == HttpStatusCode.NotAcceptable)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }
            else if (response.StatusCode == (HttpStatusCode)425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Fetches one alarm definition. The request is an anonymous object with the requested uid
        /// and the box uid. There is no custom status mapping, so any non-success throws from
        /// EnsureSuccessStatusCode.
        /// </summary>
        public async Task<AlarmMonitorDefinition> GetAlarmMonitorDefiniton(GetAlarmDefinitionArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            var data = new
            {
                uid = args.Uid,
                BoxId = box.BoxUid
            };

            // The box uid is taken from the resolved entity rather than from args, so the caller
            // needs to supply only the box number and the definition uid.
            var response = await accessor.CallServer(_boxProcessHelper.GetAlarmDefinition, data, box.CurrentSessionId).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<AlarmMonitorDefinition>().ConfigureAwait(false);
        }

        /// <summary>
        /// Lists every alarm definition of a box by sending only its uid. The same plain success
        /// check is used as for the single lookup.
        /// </summary>
        public async Task<IList<AlarmMonitorDefinition>> GetAlarmMonitorDefintions(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(box.ApiUrl);

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            var data = new
            {
                boxUid = box.BoxUid
            };

            var response = await accessor.CallServer(_boxProcessHelper.GetAlarmDefinitions, data, box.CurrentSessionId).ConfigureAwait(false);

            // Any failure status throws here before the body is read, so the list is deserialized
            // only from successful responses.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<IList<AlarmMonitorDefinition>>().ConfigureAwait(false);
        }

        #endregion handle HttpService directly
    }
}
