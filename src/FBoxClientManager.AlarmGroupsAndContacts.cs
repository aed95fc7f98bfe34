/*
 * Routes box and alarm operations to different servers through BoxServerAccessor instances. The
 * box list comes from the main server. Alarm groups and device tag results go to the box's own API
 * server, found by resolving the box number with GetBoxEntity. Alarm contacts go to a comm server
 * whose URL is first read from the main server. Each request names a _boxProcessHelper endpoint; a
 * 400 response is decoded into an ErrorCode description and thrown, and any other failure status
 * is left to EnsureSuccessStatusCode.
 */
using ObbeNia.Contract;
using ObbeNia.NetHttp;
using Nito.AsyncEx;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace ObbeNia
{
    /// <summary>
    /// 物聯網管理類別
    /// </summary>
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable

    {
        #region Public Methods

        /// <summary>
        /// Builds Box objects by hand from an untyped JSON payload from the main server, instead of
        /// deserializing a typed list.
        /// </summary>
        public async Task<IList<Box>> GetBoxs()
        {
            // The main server accessor is used here with no arguments, so the list is whatever
            // that endpoint returns for the current connection.
            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetBoxs, null).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            await response.Content.ReadAsStringAsync();

            // Each element is expected to have an alias plus a nested box object with boxNo,
            // connectionState, net and boxType; a missing member makes the dynamic access fail at
            // runtime.
            var boxRegs = await response.Content.ReadAsAsync<dynamic>().ConfigureAwait(false);
            // A null body yields null rather than an empty list, so callers must check for both.
            if (boxRegs == null)
                return null;

            IList<Box> boxes = new List<Box>();

            foreach (var boxReg in boxRegs)
            {
                Box box = new Box();
                box.Alias = boxReg.alias;
                box.BoxNo = boxReg.box.boxNo;
                // The numeric connectionState, net and boxType values are cast straight to the
                // enums, so a value with no matching member is still accepted as a plain number.
                box.ConnectionState = (BoxConnectionState)boxReg.box.connectionState;
                box.NetworkType = (NetworkTypes)boxReg.box.net;
                box.BoxType = (BoxTypes)boxReg.box.boxType;

                boxes.Add(box);
            }

            return boxes;
        }

        /// <summary>
        /// Alarm groups are fetched from the box's own API server (boxEntity.ApiUrl), not the main server,
        /// and are keyed by the box's internal uid rather than its box number.
        /// </summary>
        public async Task<IList<BoxAlarmGroupDto>> GetBoxAlarmGroupsV2(BoxArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            #region 原本對外接口的撰寫方式
            // GetBoxEntity turns the public box number into the entity holding the internal uid
            // and the per-box ApiUrl that the following calls need.
            var boxEntity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var boxUidArgs = new IdArgs<long>(boxEntity.BoxUid);

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            // A null accessor for the box's ApiUrl is reported as ArgumentNullException naming
            // "accessor", not as a problem with the box.
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));

            var response = await accessor.CallServer(_boxProcessHelper.GetBoxAlarmGroups, boxUidArgs).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
            // An empty JSON body deserializes to null here, not to an empty list.
            return await response.Content.ReadAsAsync<IList<BoxAlarmGroupDto>>();
            #endregion
        }

        public async Task AddBoxAlarmGroupV2(AddBoxAlarmGroupArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            #region 原本對外接口的撰寫方式
            var boxEntity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // Writes the resolved uid into the caller's args object, overwriting any BoxId it
            // already had, because the box server identifies boxes by uid.
            args.BoxId = boxEntity.BoxUid;

            var response = await accessor.CallServerTyped(_boxProcessHelper.AddBoxAlarmGroups, args).ConfigureAwait(false);

            // On 400 the body carries an error code, which is parsed into ErrorCode and rethrown
            // as a BoxException that names the box number. Any other non-success status falls
            // through to EnsureSuccessStatusCode, which throws HttpRequestException.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            response.EnsureSuccessStatusCode();
            #endregion
        }

        public async Task UpdateBoxAlarmGroupV2(UpdateBoxAlarmGroupArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            #region 原本對外接口的撰寫方式
            var boxEntity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // As in the add call, BoxId is replaced with the resolved uid before the update is
            // sent.
            args.BoxId = boxEntity.BoxUid;

            var response = await accessor.CallServerTyped(_boxProcessHelper.UpdateBoxAlarmGroups, args).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            response.EnsureSuccessStatusCode();
            #endregion
        }

        public async Task RemoveBoxAlarmGroupV2(RemoveBoxAlarmGroupArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            #region 原本對外接口的撰寫方式
            var boxEntity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));
            // Removal also targets the group by uid; the 400 handling below matches the add and
            // update calls.
            args.BoxId = boxEntity.BoxUid;

            var response = await accessor.CallServerTyped(_boxProcessHelper.RemoveBoxAlarmGroups, args).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            response.EnsureSuccessStatusCode();
            #endregion
        }

        /// <summary>
        /// Contacts are not tied to a box, so no box lookup is made; the comm server URL decides
        /// where the request goes.
        /// </summary>
        public async Task<IList<AlarmContactDto>> GetAlarmContactsV2()
        {
            #region
            // The URL is fetched from the main server on every call; nothing in this method caches
            // it.
            var commServerUrl = await GetCommServerUrl();

            if (!new Dictionary<string, BoxServerAccessor>().TryGetValue(commServerUrl, out BoxServerAccessor commServerAccessor))
            {
                ProcessBoxServiceAccess(commServerUrl);
            }
            var accessor = GetBoxServerAccessor(commServerUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));

            // Called with null arguments, so the returned contacts are whatever the comm server's
            // contacts endpoint gives for this session.
            var response = await accessor.CallServer(_boxProcessHelper.GetContacts, null).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<IList<AlarmContactDto>>();
            #endregion
        }

        public async Task AddAlarmContactV2(AddAlarmContactArgs args)
        {
            #region
            var commServerUrl = await GetCommServerUrl();
            if (!new Dictionary<string, BoxServerAccessor>().TryGetValue(commServerUrl, out BoxServerAccessor commServerAccessor))
            {
                ProcessBoxServiceAccess(commServerUrl);
            }
            var accessor = GetBoxServerAccessor(commServerUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));

            var response = await accessor.CallServerTyped(_boxProcessHelper.AddContacts, args).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                // Contact errors are thrown as a plain Exception carrying the ErrorCode
                // description, since there is no box number to attach a BoxException to.
                throw new Exception(errorCode.ToDescription());
            }

            response.EnsureSuccessStatusCode();
            #endregion
        }

        public async Task UpdateAlarmContactV2(UpdateAlarmContactArgs args)
        {
            #region
            var commServerUrl = await GetCommServerUrl();
            if (!new Dictionary<string, BoxServerAccessor>().TryGetValue(commServerUrl, out BoxServerAccessor commServerAccessor))
            {
                ProcessBoxServiceAccess(commServerUrl);
            }
            var accessor = GetBoxServerAccessor(commServerUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));

            var response = await accessor.CallServerTyped(_boxProcessHelper.UpdateContacts, args).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new Exception(errorCode.ToDescription());
            }

            response.EnsureSuccessStatusCode();
            #endregion
        }

        public async Task RemoveAlarmContactV2(RemoveAlarmContactArgs args)
        {
            #region
            var commServerUrl = await GetCommServerUrl();
            if (!new Dictionary<string, BoxServerAccessor>().TryGetValue(commServerUrl, out BoxServerAccessor commServerAccessor))
            {
                ProcessBoxServiceAccess(commServerUrl);
            }
            var accessor = GetBoxServerAccessor(commServerUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));

            // Deletion uses the DeleteContact endpoint with the caller's args passed as-is;
            // nothing is filled in from a box entity.
            var response = await accessor.CallServerTyped(_boxProcessHelper.DeleteContact, args).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new Exception(errorCode.ToDescription());
            }

            response.EnsureSuccessStatusCode();
            #endregion
        }

        /// <summary>
        /// Returns the raw response body as the URL with no trimming or parsing, so the body must
        /// be exactly the address that GetBoxServerAccessor is keyed by.
        /// </summary>
        private async Task<string> GetCommServerUrl()
        {
            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetCommserverUrl, null);

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<IList<DeviceTagResult>> GetDeviceTagResults(BoxArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            #region 原本對外接口的撰寫方式
            var boxEntity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(boxEntity.ApiUrl);
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));

            // Unlike the alarm group calls, this sends the box's CurrentSessionId along with the
            // request, and args is sent as given with no BoxId filled in.
            var response = await accessor.CallServerTyped(_boxProcessHelper.GetDeviceTagResultsByBox, args, boxEntity.CurrentSessionId).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            // A 429 response is checked after the 400 case and mapped to the AccessFrequencyFast
            // description; the status is cast from its number.
            if (response.StatusCode == (HttpStatusCode)429)
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());


            response.EnsureSuccessStatusCode();

            // On success the body is deserialized directly into the typed result list.
            return await response.Content.ReadAsAsync<IList<DeviceTagResult>>();
            #endregion
        }

        #endregion
    }
}
