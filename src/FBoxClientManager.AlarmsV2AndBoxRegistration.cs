/*
 * Sends typed HTTP requests for boxes and maps each reply to a result or an exception. Per-box
 * calls find the box entity, pick an accessor for its ApiUrl and send the box's CurrentSessionId
 * with the request. Control-group and multi-write calls first get a comm-server URL and pass it to
 * ProcessBoxServiceAccess before asking for that URL's accessor. Register, batch list, update,
 * unregister, device-configuration source and cell-location calls go through
 * _mainBoxServerAccessor. Replies are checked in a fixed order: specific status codes first, then
 * EnsureSuccessStatusCode for any other non-success code, then the body is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ObbeNia.Contract;
using Microsoft.AspNet.SignalR.Client;
using ObbeNia.Contract.Entity;
using ObbeNia.NetHttp;
using Newtonsoft.Json;
using System.Net;

#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        /// <summary>
        ///         Alarm Manage
        /// </summary>
        public async Task<IList<long>> AddAlarmDefinitionV2(AddAlarmDefArgsV2 args)
        {
            // A null args object fails at once, before any box lookup or network traffic.
            if (args == null) throw new ArgumentNullException(nameof(args));
            // The box entity gives the two inputs used below: ApiUrl picks which server accessor
            // to use, and CurrentSessionId goes out with the request.
            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(box.ApiUrl);
            // If no accessor exists for the box's ApiUrl, the method ends here with
            // ArgumentNullException and nothing is sent.
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // The request carries the caller's args unchanged, plus the session id taken from the
            // box entity.
            var response = await accessor.CallServerTyped(_boxProcessHelper.AddAlarmDefV2, args, box.CurrentSessionId).ConfigureAwait(false);
            // A 400 reply carries an error code in its message. That code is parsed into
            // ErrorCode, and its description becomes the BoxException text, tagged with the box
            // number.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            // 429 is compared by its raw number. It becomes a plain Exception, not a BoxException,
            // so handlers that catch only BoxException will not catch it.
            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            // Any other non-2xx status throws HttpRequestException here. The 400 and 429 checks
            // must stay above this line, or their specific messages are lost.
            response.EnsureSuccessStatusCode();
            // The success body is read as a list of long values and returned as is.
            return await response.Content.ReadAsAsync<IList<long>>().ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same lookup, send and status-mapping steps as the add call, but reads no body.
        /// Success is simply the absence of an exception.
        /// </summary>
        public async Task UpdateAlarmDefinitionV2(UpdateAlarmDefArgsV2 args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            var response = await accessor.CallServerTyped(_boxProcessHelper.UpdateAlarmDefV2, args, box.CurrentSessionId).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Same flow as the update call, sent to the remove endpoint. Nothing is returned on
        /// success.
        /// </summary>
        public async Task RemoveAlarmDefinitionV2(RemoveAlarmDefArgsV2 args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            var response = await accessor.CallServerTyped(_boxProcessHelper.RemoveAlarmDefV2, args, box.CurrentSessionId).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            response.EnsureSuccessStatusCode();
        }


        /// <summary>
        /// Returns the filtered definitions after copying each one's TagName onto its
        /// DeviceTagMapper.
        /// </summary>
        public async Task<IList<AlarmDefintitionDtoV2>> GetSomeAlarmDefinitionDtosV2(GetSomeAlarmArgsV2 args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            var response = await accessor.CallServerTyped(_boxProcessHelper.GetSomeAlarmDefinitionDtosV2, args, box.CurrentSessionId).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            response.EnsureSuccessStatusCode();
            var result = await response.Content.ReadAsAsync<IList<AlarmDefintitionDtoV2>>().ConfigureAwait(false);
            // After reading, each definition with a DeviceTagMapper gets the mapper's Name
            // overwritten by its own TagName. Definitions without a mapper keep null there and are
            // returned untouched.
            foreach (var alarmDefinition in result)
            {
                if (alarmDefinition.DeviceTagMapper != null)
                {
                    alarmDefinition.DeviceTagMapper.Name = alarmDefinition.TagName;
                }
            }
            return result;
        }


        /// <summary>
        /// Reads every alarm definition for one box, using only the box number as input. It then
        /// does the same TagName-to-mapper copy as the filtered query.
        /// </summary>
        public async Task<IList<AlarmDefintitionDtoV2>> GetAllAlarmDefinitionsV2(BoxArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            var response = await accessor.CallServerTyped(_boxProcessHelper.GetAllAlarmDefinitionsV2, args, box.CurrentSessionId).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            response.EnsureSuccessStatusCode();
            var result = await response.Content.ReadAsAsync<IList<AlarmDefintitionDtoV2>>().ConfigureAwait(false);
            // The mapper Name is replaced on every definition that has a mapper. Callers therefore
            // see TagName in both places, whatever the server sent as the mapper name.
            foreach (var alarmDefinition in result)
            {
                if (alarmDefinition.DeviceTagMapper != null)
                {
                    alarmDefinition.DeviceTagMapper.Name = alarmDefinition.TagName;
                }
            }
            return result;
        }


        /// <summary>
        /// Confirming an alarm has no 400 or 429 handling. Every failure status, including those
        /// two, surfaces as the HttpRequestException from EnsureSuccessStatusCode.
        /// </summary>
        public async Task ConfirmAlarm(AlarmConfirmArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            var response = await accessor.CallServerTyped(_boxProcessHelper.ConfirmAlarm, args, box.CurrentSessionId).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        ///      Control Group
        /// </summary>
        public async Task<IList<BatchControlGroupResult>> GetBatchGroups()
        {
            // Here the target is a comm-server URL, not a box ApiUrl. This await has no
            // ConfigureAwait(false), so the code after it resumes on the captured context.
            var url = await GetCommServerUrl();
            // ProcessBoxServiceAccess is handed the URL before the accessor is requested for it.
            // Keep that order in each control-group and multi-write method.
            ProcessBoxServiceAccess(url);
            var accessor = GetBoxServerAccessor(url);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // Sends no body arguments and no session id. Errors are checked only through
            // EnsureSuccessStatusCode.
            var response = await accessor.CallServer(_boxProcessHelper.GetBatchGroups, null).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<IList<BatchControlGroupResult>>();
        }

        public async Task BatchGroupWrite(BatchControlWriteRequest request)
        {
            var url = await GetCommServerUrl();
            ProcessBoxServiceAccess(url);
            var accessor = GetBoxServerAccessor(url);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // Group writes go out without a session id. The request object is the whole payload.
            var response = await accessor.CallServerTyped(_boxProcessHelper.BatchGroupWriteValue, request).ConfigureAwait(false);
            // A 400 becomes a plain Exception carrying the ErrorCode description. The request has
            // no box number to attach, so no BoxException is used.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorDescription = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>().ToDescription();
                throw new Exception(errorDescription);
            }
            response.EnsureSuccessStatusCode();

        }

        /// <summary>
        /// Reads the latest write records for a control group. It uses the same URL, accessor and
        /// 400 handling as the group write.
        /// </summary>
        public async Task<IList<BatchWriteValueResult>> GetControlGroupLastRecord(BatchWriteValueRecordRequest request)
        {
            var url = await GetCommServerUrl();
            ProcessBoxServiceAccess(url);
            var accessor = GetBoxServerAccessor(url);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            var response = await accessor.CallServerTyped(_boxProcessHelper.GetBatchWriteValueLastRecord, request).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorDescription = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>().ToDescription();
                throw new Exception(errorDescription);
            }
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<IList<BatchWriteValueResult>>();
        }

        /// <summary>
        /// Resends one item of a control-group write. Its error handling matches the other
        /// comm-server calls, and it returns nothing.
        /// </summary>
        public async Task BatchControlGroupSingleItemWriteValueAgain(BatchControlWriteSingleItemRequest request)
        {
            var url = await GetCommServerUrl();
            ProcessBoxServiceAccess(url);
            var accessor = GetBoxServerAccessor(url);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            var response = await accessor.CallServerTyped(_boxProcessHelper.BatchGroupWriteSingleValueAgain, request).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorDescription = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>().ToDescription();
                throw new Exception(errorDescription);
            }
            response.EnsureSuccessStatusCode();
        }

        public async Task<MultiBoxWriteValueResponse> MultiWriteValue(IList<MultiWriteValueRequest> requests)
        {
            var url = await GetCommServerUrl();
            ProcessBoxServiceAccess(url);
            var accessor = GetBoxServerAccessor(url);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // The whole request list goes out as a single call. A null or empty list is passed
            // through without a check.
            var response = await accessor.CallServerTyped(_boxProcessHelper.MultiWriteValue, requests).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorDescription = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>().ToDescription();
                throw new Exception(errorDescription);
            }
            response.EnsureSuccessStatusCode();
            // On success the body becomes one MultiBoxWriteValueResponse covering all requested
            // boxes.
            return await response.Content.ReadAsAsync<MultiBoxWriteValueResponse>();
        }

        public async Task<MultiBoxWriteValueResponse> MultiWriteValueAgain(MultiWriteValueAgainRequest request)
        {
            var url = await GetCommServerUrl();
            ProcessBoxServiceAccess(url);
            var accessor = GetBoxServerAccessor(url);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // Retries a multi-box write in a single request. Status handling is the same as the
            // first write, and the same response type is returned.
            var response = await accessor.CallServerTyped(_boxProcessHelper.MultiWriteValueAgain, request).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorDescription = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>().ToDescription();
                throw new Exception(errorDescription);
            }
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<MultiBoxWriteValueResponse>();
        }

        public async Task<IList<MultiBoxWriteValueLogResponse>> MultiWriteLog(int requestId)
        {
            var url = await GetCommServerUrl();
            ProcessBoxServiceAccess(url);
            var accessor = GetBoxServerAccessor(url);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // The integer requestId itself is sent as the typed argument. The reply is read as a
            // list of log entries.
            var response = await accessor.CallServerTyped(_boxProcessHelper.MultiWriteValueLog, requestId).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorDescription = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>().ToDescription();
                throw new Exception(errorDescription);
            }
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<IList<MultiBoxWriteValueLogResponse>>();
        }

        /// <summary>
        /// Awaken
        /// </summary>
        /// <returns>Returns the box identifier from main box server.</returns>
        public async Task<long> RegisterBox(RegisterBoxArgs args)
        {
            // Registration goes to the main box server, not a per-box accessor, so no box lookup
            // or session id is needed first.
            if (args == null) throw new ArgumentNullException(nameof(args));

            var response = await _mainBoxServerAccessor.CallServer(
                _boxProcessHelper.RegisterBox, args).ConfigureAwait(false);

            // A 404 is reported against the box group id rather than the box number. The message
            // covers both a missing group and a missing box.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxGroupException(args.BoxGroupId, "Box group or box not found");
            }

            // The code treats 414 from this endpoint as "box not found", so it reports BoxNo
            // rather than a URI length problem.
            if (response.StatusCode == HttpStatusCode.RequestUriTooLong)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            // A 304 means the box is already registered. The alias is included in the exception
            // alongside the box number.
            if (response.StatusCode == HttpStatusCode.NotModified)
            {
                throw new BoxException(args.BoxNo, args.Alias, "Box has already been registered.");
            }

            // A 403 maps to a wrong box password, again reporting both box number and alias.
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new BoxException(args.BoxNo, args.Alias, "Wrong box password.");
            }

            // A 409 maps to an alias clash. Each status check in this method is independent, and
            // the order only matters before EnsureSuccessStatusCode.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                throw new BoxException(args.BoxNo, args.Alias, "Box name already exists.");
            }

            response.EnsureSuccessStatusCode();
            // After a successful registration the box is looked up by number and the result is
            // discarded. If this lookup throws, the caller gets an exception even though the
            // server already accepted the registration.
            await GetBoxEntityByBoxNo(args.BoxNo);
            // The body is a single long value, which is returned as the result.
            return await response.Content.ReadAsAsync<long>().ConfigureAwait(false);
        }

        /// <summary>
        /// Sends only the BatchBoxes collection from args to the main server.
        /// </summary>
        public async Task BatchBoxList(BatchBoxListArgs args)
        {
            if (args ==null) throw new ArgumentNullException(nameof(args));
            var result = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.BatchBoxList,args.BatchBoxes).ConfigureAwait(false);
            // A 406 reply becomes a plain Exception with a fixed message. Other failures go
            // through EnsureSuccessStatusCode.
            if (result.StatusCode == HttpStatusCode.NotAcceptable)
                throw new Exception("FBox has owner or box password not match");
            result.EnsureSuccessStatusCode();
        }

        public async Task UpdateBox(UpdateBoxArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));

            // The cached entity is used first. GetBoxEntity is awaited only when the cache returns
            // null.
            var box = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ??
                      await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            if (box == null) throw new BoxException(args.BoxNo, "Box not found.");
            // The server gets the registration id (BoxRegId) and the new alias, not the box
            // number. A missing registration id is only caught if the server rejects the request.
            var updateArgs = new { Id = box.BoxRegId, args.Alias };
            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.UpdateBox,
                updateArgs).ConfigureAwait(false);

            // A 404 from the main server maps to the same "Box not found." BoxException as a
            // failed local lookup.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            response.EnsureSuccessStatusCode();
        }

        public async Task UnregisterBoxV2(UnregisterBoxArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            // Same cache-then-fetch lookup as UpdateBox, written as two statements.
            var box = _fBoxCacheManager.GetFBoxEntity(args.BoxNo);
            if (box == null) box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            if (box == null) throw new BoxException(args.BoxNo, "Box not found.");
            // The argument object holds only the registration id, under the lowercase key regid.
            var boxArgs = new { regid = box.BoxRegId };
            // Differs from UnregisterBox only in the endpoint chosen from _boxProcessHelper.
            // Lookup, arguments and status handling are identical.
            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.UnregisterBoxV2,
                boxArgs).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            response.EnsureSuccessStatusCode();
        }
        /// <summary>
        /// Same steps as UnregisterBoxV2, but it calls the UnRegisterBox endpoint.
        /// </summary>
        public async Task UnregisterBox(UnregisterBoxArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var box = _fBoxCacheManager.GetFBoxEntity(args.BoxNo);
            if (box == null) box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            if (box == null) throw new BoxException(args.BoxNo, "Box not found.");
            var boxArgs = new { regid = box.BoxRegId };
            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.UnRegisterBox,
                boxArgs).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Fetches box settings from the box's own server, using the same session and status
        /// handling as the alarm calls.
        /// </summary>
        public async Task<Dictionary<BoxSettingType, string>> GetBoxSettingV2(GetBoxSettingArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            var box = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            var response = await accessor.CallServerTyped(_boxProcessHelper.GetBoxSettingV2, args,
                box.CurrentSessionId).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            response.EnsureSuccessStatusCode();
            // The list of type/value pairs is turned into a dictionary keyed by type. For example,
            // [{Type: A, Value: "1"}, {Type: B, Value: "0"}] becomes {A: "1", B: "0"}. A repeated
            // Type in the reply makes ToDictionary throw ArgumentException.
            return (await response.Content.ReadAsAsync<IList<BoxSettingTypeDtoResp>>()).ToDictionary(x => x.Type, x => x.Value);
        }

        public async Task SetBoxDeviceConfigurationSource(SetBoxDeviceConfigurationSourceArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            // The cache is tried first, then GetBoxEntity. A null from both ends the call with
            // BoxException.
            var box = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ??
                      await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            if (box == null) throw new BoxException(args.BoxNo, "Box not found.");

            // The server identifies the box here by BoxUid, sent as boxId, not by BoxRegId or
            // BoxNo.
            var boxArgs = new
            {
                src = args.Source,
                boxId = box.BoxUid
            };

            // The call goes to the main box server rather than the box's ApiUrl, and sends no
            // session id.
            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.SetBoxDeviceConfigurationSource,
                boxArgs).ConfigureAwait(false);

            // A 404 is reported as "Box not found." against the caller's box number, even though
            // the server was sent BoxUid.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// The four cell identifiers are ints that go straight into the query string. For example,
        /// mcc 460, mnc 0, lac 1, ci 2 gives "celllocation?mcc=460&amp;mnc=0&amp;lac=1&amp;ci=2".
        /// </summary>
        public async Task<CellLocationResult> GetCellLocation(int mcc, int mnc, int lac, int ci)
        {
            try
            {
                // The result type is passed as CellLocationResult, and the request is built by the
                // lambda on the client CallServer supplies.
                return await _mainBoxServerAccessor.CallServer<CellLocationResult>(
                        client => client.GetAsync(
                            $"celllocation?mcc={mcc}&mnc={mnc}&lac={lac}&ci={ci}"));
            }
            catch (Exception e)
            {
                // Any failure, whether network, status or parsing, is rethrown as BoxException.
                // The original exception is kept as the inner exception for diagnosis.
                throw new BoxException("Error querying cell location.", e);
            }
        }


        /// <summary>
        /// Sends the enabled flags to the UpdateBoxSetting endpoint on the box's own server.
        /// </summary>
        public async Task SetDmonAlarmHdataEnabled(SetItemEnabledArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            // The box comes from the cache or GetBoxEntity. Here a null box gives BoxException
            // instead of a null dereference when ApiUrl is read.
            var box = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ??
                      await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            if (box == null) throw new BoxException(args.BoxNo, "Box not found.");

            var accessor = GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));

            // The full SetItemEnabledArgs object is sent as the setting update, together with the
            // box's current session id.
            var response = await accessor.CallServerTyped(_boxProcessHelper.UpdateBoxSetting, args, box.CurrentSessionId).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            // A 429 here is a plain Exception, matching the per-box alarm and setting calls above.
            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            response.EnsureSuccessStatusCode();
        }
    }
}
