/*
 * Fetches box groups from the main box server and turns them into BoxGroup and Box objects for
 * callers. GetBoxGroup asks for one group using the given args and reads the reply as loosely
 * typed JSON. GetBoxGroups reads all groups into typed DTOs and also writes each registered box
 * into the class's FBox cache manager. Both methods send their request through the same server
 * accessor. Both throw on a non-success HTTP status before reading the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ObbeNia.Contract;
using ObbeNia.Contract.Entity;
using ObbeNia.NetHttp;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObbeNia
{
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        /// <summary>
        /// Builds one group from a dynamic JSON object, so field names are matched only at run time
        /// and not checked by the compiler.
        /// </summary>
        public async Task<BoxGroup> GetBoxGroup(GetBoxGroupArgs args)
        {
            // Rejects null args before any network call is made.
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetBoxGroupByUid, args)
                                                       .ConfigureAwait(false);

            // A non-2xx status throws HttpRequestException here, so callers get an exception, not
            // a null or partial group.
            response.EnsureSuccessStatusCode();

            dynamic boxGroup = await response.Content.ReadAsAsync<object>()
                                              .ConfigureAwait(false);

            // A null result is returned only when the body reads as nothing; an empty group still
            // produces a BoxGroup with no boxes.
            if (boxGroup == null)
                return null;

            var result = new BoxGroup
                         {
                             Uid  = boxGroup.id,
                             Name = boxGroup.name
                         };

            var boxes = new List<Box>();

            // Each registration adds one Box, reading the number and three state fields from its
            // nested box object and the alias from the registration itself.
            foreach (dynamic boxReg in boxGroup.boxRegs)
            {
                Box box = new Box();

                box.BoxNo = boxReg.box.boxNo;
                box.Alias = boxReg.alias;

                // Raw numeric values are cast straight to the enums, and a C# enum cast accepts
                // numbers that have no named member.
                box.ConnectionState = (BoxConnectionState)boxReg.box.connectionState;
                box.BoxType         = (BoxTypes)boxReg.box.boxType;
                box.NetworkType     = (NetworkTypes)boxReg.box.net;

                boxes.Add(box);
            }

            result.Boxes = boxes;

            return result;
        }

        public async Task<IList<BoxGroup>> GetBoxGroups()
        {
            IList<BoxGroup> boxGroups = new List<BoxGroup>();
            var             response = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetBoxGroup, null)
                                                       .ConfigureAwait(false);

            response.EnsureSuccessStatusCode();

            IList<BoxGroupDto> boxGroupsDto = await response.Content.ReadAsAsync<IList<BoxGroupDto>>()
                                                            .ConfigureAwait(false);

            // An empty server reply skips the loop, so the method returns an empty list.
            if (boxGroupsDto.Any())
            {
                foreach (BoxGroupDto dto in boxGroupsDto)
                {
                    var boxGroup = new BoxGroup();
                    boxGroup.Uid  = dto.Id;
                    boxGroup.Name = dto.Name;

                    var boxes = new List<Box>();

                    foreach (BoxRegistrationDto boxRegistrationDto in dto.BoxRegs)
                    {
                        // Null registrations are skipped, but a registration whose Box is null is
                        // still added, with only its Alias set.
                        if (boxRegistrationDto == null) continue;
                        var box = new Box();
                        box.Alias = boxRegistrationDto.Alias;
                        if (boxRegistrationDto.Box != null)
                        {
                            box.BoxId  = boxRegistrationDto.Box.Id;
                            // The null-conditional access leaves both URLs null when the box has
                            // no comm server, rather than throwing.
                            box.ApiBaseUrl = boxRegistrationDto.Box?.CommServer?.ApiBaseUrl;
                            box.SignalrUrl = boxRegistrationDto.Box?.CommServer?.SignalrUrl;
                            box.BoxNo  = boxRegistrationDto.Box?.BoxNo;
                            box.BoxType = boxRegistrationDto.Box.BoxType;
                            box.ConnectionState = boxRegistrationDto.Box.ConnectionState;
                            box.Disabled        = boxRegistrationDto.Box.Disabled;
                            box.Owned           = boxRegistrationDto.Owned;
                            box.NetworkType     = boxRegistrationDto.Box.NetworkType;
                            // Every box with Box data is stored in the cache together with its
                            // group id, registration id, session id and comm server URLs.
                            _fBoxCacheManager.AddOrUpdateFBox(new FBoxEntityCache
                                                              {
                                                                  BoxNo       = box.BoxNo,
                                                                  ApiUrl       = boxRegistrationDto.Box.CommServer?.ApiBaseUrl,
                                                                  BoxGroupId  = dto.Id,
                                                                  BoxRegId    = boxRegistrationDto.Id,
                                                                  BoxUid      = boxRegistrationDto.Box.Id,
                                                                  CurrentSessionId = boxRegistrationDto.Box.CurrentSessionId,
                                                                  Desc        = boxRegistrationDto.Box.Memo,
                                                                  SignalRUrl  = boxRegistrationDto.Box.CommServer?.SignalrUrl,
                                                                  State       = boxRegistrationDto.Box.ConnectionState,
                                                              });
                        }

                        boxes.Add(box);
                    }

                    boxGroup.Boxes = boxes;
                    // Groups are added in the order the server returned them.
                    boxGroups.Add(boxGroup);
                }
            }

            return boxGroups;
        }
    }
}
