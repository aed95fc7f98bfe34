/*
 * Turns box and box-group management requests into single HTTP calls. Each method rejects a null
 * argument and sends one request through an accessor. It then maps particular HTTP status codes to
 * a BoxException or BoxGroupException with a readable message. Finally it calls
 * EnsureSuccessStatusCode, so any other failing status still throws. Most methods talk to the main
 * server accessor. ChangeBoxOwner and RebootBox first resolve the box entity and send to the
 * accessor obtained from that entity's ApiUrl. All requests are built through the shared
 * _boxProcessHelper.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ObbeNia.Contract;
using ObbeNia.Contract.Entity;
using ObbeNia.NetHttp;

namespace ObbeNia
{
    /// <summary>
    /// The interface class that client driver expose to user.
    /// </summary>
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        /// <summary>
        /// Sends the owner change to the server that serves this box, found from the box entity,
        /// rather than to the main server.
        /// </summary>
        public async Task ChangeBoxOwner(ChangeBoxOwnerArgsV2 args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // The try covers every step, so any failure reaches the caller as a BoxException with
            // the message "change box owner failed" and the original exception as inner exception.
            // This includes the "Box not found." and null-accessor exceptions thrown inside it.
            try
            {
                // The cached entity is preferred; GetBoxEntity is awaited only when the cache
                // manager returns null for this box number.
                var cache = _fBoxCacheManager.GetFBoxEntity(args.BoxNo) ?? await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
                if (cache == null)
                    throw new BoxException(args.BoxNo, "Box not found.");

                var accessor = GetBoxServerAccessor(cache.ApiUrl);
                if (accessor == null)
                    throw new ArgumentNullException(nameof(accessor));

                var response = await accessor.CallServerTyped(_boxProcessHelper.ChangeBoxOwnerV2, args).ConfigureAwait(false);

                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // A 400 response carries an error code in its body; that code is parsed into
                    // ErrorCode and its description becomes the exception message.
                    var errorCode = HttpResponseMessageExtension.ResponseMessageErrorCode(response).ParseEnum<ErrorCode>();
                    throw new BoxException(args.BoxNo, errorCode.ToDescription());
                }

                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                throw new BoxException("change box owner failed", ex);
            }
        }

        public async Task<IList<BoxLocation>> GetBoxLocations(GetLocationArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // All requested box numbers go out in one call, and the success body is read as a list
            // of locations.
            var response = await _mainBoxServerAccessor.CallServerTyped(_boxProcessHelper.GetBoxLocation, args.BoxNos).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<IList<BoxLocation>>();
        }

        public async Task<bool> CheckBoxIsBelongs(BoxArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // A NotAcceptable (406) response from the main server means the box number is not
            // known.
            var response = await _mainBoxServerAccessor.CallServerTyped(_boxProcessHelper.CheckBoxBelongs, args.BoxNo);

            if (response.StatusCode == HttpStatusCode.NotAcceptable)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<bool>();
        }

        public async Task UpdateBoxAlias(UpdateBoxArgsV2 args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            var response = await _mainBoxServerAccessor.CallServerTyped(_boxProcessHelper.UpdateBoxAliasV2, args);

            response.EnsureSuccessStatusCode();
        }

        public async Task RebootBox(BoxArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // The entity comes from GetBoxEntity alone, without the cache manager lookup used in
            // ChangeBoxOwner; its BoxUid and CurrentSessionId identify the box to reboot.
            var cache = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            var accessor = GetBoxServerAccessor(cache.ApiUrl);
            if (accessor == null)
                throw new ArgumentNullException(nameof(accessor));

            var response = await accessor.CallServer(_boxProcessHelper.RebootBox, cache.BoxUid, cache.CurrentSessionId).ConfigureAwait(false);

            // Status 425 from the box's server is reported as the box not being found.
            if (response.StatusCode == (HttpStatusCode)425)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            response.EnsureSuccessStatusCode();
        }

        public async Task<BoxTypes> GetBoxType(BoxArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetBoxType, args.BoxNo).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotAcceptable)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<BoxTypes>();
        }

        public async Task<long> AddBoxGroup(AddBoxGroupArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // Only the name is sent, under the member name boxGroupName; any other fields of the
            // arguments are not passed on.
            var request = new
            {
                boxGroupName = args.Name,
            };
            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.AddBoxGroup, request).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                throw new BoxGroupException(args.Name, "Box group name already exists.");
            }
            response.EnsureSuccessStatusCode();

            // The success body is read as a long.
            return await response.Content.ReadAsAsync<long>().ConfigureAwait(false);
        }

        public async Task UpdateBoxGroup(UpdateBoxGroupArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.UpdateBoxGroup, args).ConfigureAwait(false);

            // NotFound and Conflict are checked separately so a caller can tell a missing group
            // from a duplicate name; both exceptions carry the group's Uid and Name.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxGroupException(args.Uid, args.Name, "Box group not found.");
            }

            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                throw new BoxGroupException(args.Uid, args.Name, "Box group name already exists.");
            }

            response.EnsureSuccessStatusCode();
        }

        public async Task ChangeBoxGroup(ChangeBoxGroupArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // The request identifies the box by its BoxRegId, so the box number is first resolved
            // to its entity.
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var request = new
            {
                Id = entity.BoxRegId,
                GroupId = args.GroupId,
            };

            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.ChangeBoxGroup, request).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxException(args.BoxNo, "Box not found.");
            }

            // In this call NotFound refers to the box, while Unauthorized is reported as the
            // target group not existing.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new BoxGroupException(args.GroupId, "Box group not found.");
            }

            response.EnsureSuccessStatusCode();
        }

        public async Task RemoveBoxGroup(RemoveBoxGroupArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.RemoveBoxGroup, args).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxGroupException(args.Uid, "Box group not found.");
            }

            // NotAcceptable means the removal would leave no box group, since at least one group
            // must remain.
            if (response.StatusCode == HttpStatusCode.NotAcceptable)
            {
                throw new BoxGroupException(args.Uid, "There should be at least one box group.");
            }

            response.EnsureSuccessStatusCode();
        }
    }
}
