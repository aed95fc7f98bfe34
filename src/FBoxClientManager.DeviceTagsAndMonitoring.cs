/*
 * Wraps remote HTTP operations on a box as async methods: device tag add, update, remove and sync,
 * and starting or stopping data monitor points and groups. Every method follows the same path. It
 * checks its args, resolves the box entity from args.BoxNo, picks a server accessor by URL, and
 * sends the call with the box's CurrentSessionId. It then turns selected HTTP status codes into
 * exceptions before EnsureSuccessStatusCode. The monitoring methods also require an entry in
 * _signalRClientEventList for the box's SignalRUrl and await that entry's WaitAsync before any
 * request is sent, so their calls are held until that entry lets them through.
 */
using ObbeNia.Contract;
using ObbeNia.NetHttp;
using IdentityModel.Client;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Nito.AsyncEx;
using NodaTime;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Timers;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        /// <summary>
        /// Adds device tags to a box and returns the list of long values parsed from the success
        /// body. The call goes to the accessor for the box's ApiUrl through CallServerTyped with
        /// the AddDeviceTagList operation. A 400 and a 429 are mapped to specific exceptions, and
        /// any other non-success status is thrown by EnsureSuccessStatusCode.
        /// </summary>
        public async Task<IList<long>> AddDeviceTag(AddDeviceTagArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // The box entity supplies three things used later: ApiUrl to choose the accessor,
            // CurrentSessionId to send with the call, and BoxNo for error reporting.
            var boxEntity = await GetBoxEntity(args.BoxNo)
                .ConfigureAwait(false);
            // The accessor is looked up by the box's ApiUrl, so boxes that share an ApiUrl share
            // an accessor. A null result stops the method before any request is made.
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var response = await accessor
                .CallServerTyped(_boxProcessHelper.AddDeviceTagList, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            // The 400 check has to come before EnsureSuccessStatusCode. Otherwise the error code
            // carried in the response message would be lost behind a generic HttpRequestException.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                // This remap happens only in AddDeviceTag. For example, a 400 whose error code
                // parses to DeviceTagNotFound is thrown as a BoxException with the description of
                // BoxNotSupportDeviceTag. Any other parsed code passes through unchanged.
                if (errorCode == ErrorCode.DeviceTagNotFound)
                {
                    errorCode = ErrorCode.BoxNotSupportDeviceTag;
                }
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            else if ((int)response.StatusCode == 429)
            {
                // A 429 becomes a plain Exception carrying the AccessFrequencyFast description,
                // not a BoxException, so it does not carry args.BoxNo.
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            // Statuses not handled above, such as 401, 404 or 500, reach this call, which throws
            // HttpRequestException for any non-success code.
            response.EnsureSuccessStatusCode();
            // This read is the only one in the file without ConfigureAwait(false). Its
            // continuation therefore resumes on the captured context.
            return await response.Content.ReadAsAsync<IList<long>>();
        }

        /// <summary>
        /// Updates device tags with the UpdateDeviceTagList operation. The flow and error mapping
        /// match AddDeviceTag, except that a DeviceTagNotFound code is not remapped and nothing is
        /// read from a success response.
        /// </summary>
        public async Task UpdateDeviceTag(UpdateDeviceTagArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var response = await accessor
                .CallServerTyped(_boxProcessHelper.UpdateDeviceTagList, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            // The error code is parsed from the response message with ParseEnum<ErrorCode>, and
            // its description becomes the BoxException message for this box.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            else if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Removes device tags with the RemoveDeviceTagList operation. It maps 400 and 429 the same
        /// way UpdateDeviceTag does and returns nothing on success.
        /// </summary>
        public async Task RemoveDeviceTag(RemoveDeviceTagArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var response = await accessor
                .CallServerTyped(_boxProcessHelper.RemoveDeviceTagList, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            else if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Asks the box server to sync device tags for the box named by a plain BoxArgs, using the
        /// SyncDeviceTag operation. The error handling matches the other tag methods: 400 becomes a
        /// BoxException with the parsed code, 429 becomes AccessFrequencyFast, and anything else
        /// goes through EnsureSuccessStatusCode.
        /// </summary>
        public async Task SyncDeviceTag(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var response = await accessor
                .CallServerTyped(_boxProcessHelper.SyncDeviceTag, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }
            else if ((int)response.StatusCode == 429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Starts monitoring for a data monitor group with StartDMonGroupEntries through
        /// CallServer. Unlike the tag methods, it first requires and awaits the
        /// _signalRClientEventList entry for the box, and it maps 425 rather than 400 or 429.
        /// </summary>
        public async Task StartDataMonitorGroup(DataMonitorGroupArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                .ConfigureAwait(false);
            // A box whose SignalRUrl has no entry fails here with "Box server not found." instead
            // of waiting on something that is absent. The same guard opens every monitoring method
            // below.
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            // Awaiting this entry before the HTTP call keeps a start or stop from going out until
            // the entry is signalled. The wait has no timeout or cancellation token here, so the
            // call can wait for as long as the entry stays unsignalled.
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // The args object is passed through whole. The box entity contributes only the session
            // id.
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StartDMonGroupEntries, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            // A 425 is reported as a BoxException for args.BoxNo with the box-offline message. 400
            // and 429 are not mapped in this method, so they surface from EnsureSuccessStatusCode
            // as HttpRequestException.
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
            // The body is read as a list of long ids. The method returns Task, though, so callers
            // get nothing from it.
            var groupIdList = await responseMessage.Content.ReadAsAsync<List<long>>()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Stops monitoring for one data monitor group with StopDMonGroupEntries. Guard, wait, 425
        /// mapping and body read all mirror StartDataMonitorGroup.
        /// </summary>
        public async Task StopDataMonitorGroup(DataMonitorGroupArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StopDMonGroupEntries, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
            var groupIdList = await responseMessage.Content.ReadAsAsync<List<long>>()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Starts monitoring for several groups at once with StartDMonGroupListEntries, taking
        /// DataMonitorGroupsArgs instead of the single-group args. The rest of the flow matches
        /// StartDataMonitorGroup.
        /// </summary>
        public async Task StartDataMonitorGroups(DataMonitorGroupsArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StartDMonGroupListEntries, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
            var groupIdList = await responseMessage.Content.ReadAsAsync<List<long>>()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Stops monitoring for several groups with StopDMonGroupListEntries. Each step follows
        /// StartDataMonitorGroups.
        /// </summary>
        public async Task StopDataMonitorGroups(DataMonitorGroupsArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StopDMonGroupListEntries, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
            var groupIdList = await responseMessage.Content.ReadAsAsync<List<long>>()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Starts every data monitor point on the box. Two things set it apart. The request payload
        /// is boxEntity.BoxUid rather than args. The accessor can come from the subscribeUrl field
        /// instead of the box's ApiUrl.
        /// </summary>
        public async Task StartAllDataMonitorPointsOnBox(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                            .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            // The accessor starts as null, and one of the two branches below assigns it. The null
            // check after them covers whichever lookup ran.
            BoxServerAccessor accessor = null;
            // When subscribeUrl is non-empty, ProcessBoxServiceAccess is called with it before the
            // lookup. Every box then goes through that one URL instead of its own ApiUrl. When it
            // is null or empty, the box's ApiUrl is used as in the other methods.
            if (!string.IsNullOrEmpty(subscribeUrl))
            {
                ProcessBoxServiceAccess(subscribeUrl);
                accessor = GetBoxServerAccessor(subscribeUrl);
            }
            else
            {
                accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            }
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // CallServerTyped gets the box's BoxUid as its argument, so the original BoxArgs is
            // used only to find the box and to report errors.
            var responseMessage = await accessor
                .CallServerTyped(_boxProcessHelper.StartBoxMonitorEntries, boxEntity.BoxUid, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
            var dmIdList = await responseMessage.Content.ReadAsAsync<List<long>>()
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Stops every data monitor point on the box with StopBoxMonitorEntries, sending the box's
        /// BoxUid. The same subscribeUrl choice as StartAllDataMonitorPointsOnBox decides which
        /// server receives the call.
        /// </summary>
        public async Task StopAllDataMonitorPointsOnBox(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            // The accessor found here is overwritten by one of the branches below, so the URL
            // actually used is the one chosen by the subscribeUrl test.
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            // Example: if subscribeUrl is empty, the else branch looks up boxEntity.ApiUrl again.
            // If it is set, ProcessBoxServiceAccess runs first and the subscribeUrl accessor
            // replaces the one from ApiUrl.
            if (!string.IsNullOrEmpty(subscribeUrl))
            {
                ProcessBoxServiceAccess(subscribeUrl);
                accessor = GetBoxServerAccessor(subscribeUrl);
            }
            else
            {
                accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            }
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var responseMessage = await accessor
                .CallServerTyped(_boxProcessHelper.StopBoxMonitorEntries, boxEntity.BoxUid, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
            var dmIdList = await responseMessage.Content.ReadAsAsync<List<long>>()
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a single data monitor point with StartDMonEntries. Unlike the group starts, it
        /// reads no body from a success response.
        /// </summary>
        public async Task StartDataMonitorPoint(DataMonitorPointArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                            .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // A 425 below becomes the offline BoxException. Other non-success codes throw from
            // EnsureSuccessStatusCode.
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StartDMonEntries, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Stops a single data monitor point with StopDMonEntries. The flow is the same as
        /// StartDataMonitorPoint.
        /// </summary>
        public async Task StopDataMonitorPoint(DataMonitorPointArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                 .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var responseMessage = await accessor
                   .CallServer(_boxProcessHelper.StopDMonEntries, args, boxEntity.CurrentSessionId)
                   .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Starts monitor items picked by name with StartDmonItemByNames through CallServerTyped.
        /// Its status mapping differs from the other monitoring methods: 421 is mapped, and 425 is
        /// not.
        /// </summary>
        public async Task StartDmonItemsByNames(StartDmonItemByNamesArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // This await and the one in StopDmonItemsByNames omit ConfigureAwait(false), so the
            // status check after it resumes on the captured context.
            var responseMessage = await accessor
                .CallServerTyped(_boxProcessHelper.StartDmonItemByNames, args, boxEntity.CurrentSessionId);

            // A 421 becomes a BoxException carrying ExceptionConstants.ClientNotFound. A 425 in
            // this method falls through to EnsureSuccessStatusCode and throws
            // HttpRequestException.
            if ((int)responseMessage.StatusCode == 421)
            {
                throw new BoxException(args.BoxNo, ExceptionConstants.ClientNotFound);
            }
            responseMessage.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Stops monitor items picked by name with StopDmonItemByNames. It keeps the same
        /// 421-to-ClientNotFound mapping as StartDmonItemsByNames.
        /// </summary>
        public async Task StopDmonItemsByNames(StopDmonItemByNamesArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            var responseMessage = await accessor
                .CallServerTyped(_boxProcessHelper.StopDmonItemByNames, args, boxEntity.CurrentSessionId);
            if ((int)responseMessage.StatusCode == 421)
            {
                throw new BoxException(args.BoxNo, ExceptionConstants.ClientNotFound);
            }
            responseMessage.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Starts monitor points named in DataMonitorPointsByNameArgs with
        /// StartSomeDataMonitorEntriesByNameOnly. It maps 425 to the offline BoxException and reads
        /// no response body.
        /// </summary>
        public async Task StartSpecificDataMonitorPointsByNameOnly(DataMonitorPointsByNameArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                            .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StartSomeDataMonitorEntriesByNameOnly, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Starts the groups named in DataMonitorGroupsArgs with StartSpecificDataMonitorGroupOnly.
        /// Here the accessor is looked up by ApiUrl and checked for null first, then replaced using
        /// the same subscribeUrl rule as the whole-box start and stop methods.
        /// </summary>
        public async Task StartSpecifiedDataMonitorGroupOnly(DataMonitorGroupsArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                            .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                            .ConfigureAwait(false);
            // The null check right after this lookup applies only to the ApiUrl accessor. The
            // replacement chosen below is used without a second null check.
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // The accessor is replaced here when subscribeUrl is set; the lookup throws if none is
            // found.
            if (!string.IsNullOrEmpty(subscribeUrl))
            {
                ProcessBoxServiceAccess(subscribeUrl);
                accessor = GetBoxServerAccessor(subscribeUrl);
            }
            else
            {
                accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            }
            // The response is checked for 425, then for success, and the body is read as a list of
            // long ids that the method does not return.
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StartSpecificDataMonitorGroupOnly, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
            var dmIdList = await responseMessage.Content.ReadAsAsync<List<long>>()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Starts monitor points addressed by group and name with
        /// StartSomeDataMonitorEntriesByGroupedNameOnly. It always uses the box's ApiUrl accessor
        /// and maps only 425.
        /// </summary>
        public async Task StartSpecificDataMonitorPointsByGroupedNameOnly(DataMonitorPointsByGroupedNameArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                            .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StartSomeDataMonitorEntriesByGroupedNameOnly, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Starts the monitor points listed in DataMonitorPointsArgs with
        /// StartSomeDataMonitorEntries. The flow is the same as the other point starts: guard,
        /// wait, ApiUrl accessor, 425 mapping, success check.
        /// </summary>
        public async Task StartDataMonitorPoints(DataMonitorPointsArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                            .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StartSomeDataMonitorEntries, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Stops the monitor points listed in DataMonitorPointsArgs with StopSomeDataMonitorPoints.
        /// It takes the same args type as StartDataMonitorPoints, so one args object can start and
        /// then stop the same points.
        /// </summary>
        public async Task StopDataMonitorPoints(DataMonitorPointsArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                            .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StopSomeDataMonitorPoints, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Stops monitor points chosen by name with StopSomeDataMonitorPointsByName. It shares
        /// DataMonitorPointsByNameArgs with StartSpecificDataMonitorPointsByNameOnly.
        /// </summary>
        public async Task StopDataMonitorPointsByName(DataMonitorPointsByNameArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                            .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StopSomeDataMonitorPointsByName, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Starts the listed points with StartTheseDataMonitorPointsOnly, taking the same
        /// DataMonitorPointsArgs as StartDataMonitorPoints but sending a different operation. The
        /// error handling is the same 425 mapping followed by EnsureSuccessStatusCode.
        /// </summary>
        public async Task StartSpecifiedDataMonitorPointsOnly(DataMonitorPointsArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                            .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StartTheseDataMonitorPointsOnly, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Like the other monitoring starts, this waits on the push connection before it sends the
        /// request.
        /// </summary>
        public async Task StartDataMonitorPointsByGroupedName(DataMonitorPointsByGroupedNameArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var boxEntity = await GetBoxEntity(args.BoxNo)
                            .ConfigureAwait(false);
            if (!_signalRClientEventList.ContainsKey(boxEntity.SignalRUrl))
            {
                throw new BoxException(boxEntity.BoxNo, "Box server not found.");
            }
            await _signalRClientEventList[boxEntity.SignalRUrl].WaitAsync()
                            .ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // Sends StartSomeDataMonitorEntriesByGroupedName.
            // StartSpecificDataMonitorPointsByGroupedNameOnly takes the same args type but sends
            // the ...ByGroupedNameOnly operation.
            var responseMessage = await accessor
                .CallServer(_boxProcessHelper.StartSomeDataMonitorEntriesByGroupedName, args, boxEntity.CurrentSessionId)
                .ConfigureAwait(false);
            if ((int)responseMessage.StatusCode == 425)
            {
                throw new BoxException(args.BoxNo, "Box is offine");
            }
            responseMessage.EnsureSuccessStatusCode();
        }
    }
}
