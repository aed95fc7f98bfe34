/*
 * Manages history-data definitions, history items and history queries for boxes through their
 * servers. Most methods follow one path: reject null args, resolve the box with
 * GetBoxEntity(BoxNo), pick the server accessor from the box's ApiUrl, send the request with the
 * box's CurrentSessionId, turn known status codes into exceptions, then call
 * EnsureSuccessStatusCode and read the body. The older definition calls report failures as
 * HistoryItemException. The V2 and item calls turn 400 into a BoxException carrying a parsed
 * ErrorCode description, and 429 into a plain Exception. GetHistoryDataList uses the main accessor
 * without any box lookup, and GetBoxState reads only the local cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ObbeNia.Contract;
using ObbeNia.Contract.Entity;
using ObbeNia.NetHttp;

namespace ObbeNia
{
    /// <summary>
    /// <para>FBox客户端管理器, 一个 FBoxClientManager 可以管理多台盒子设备</para>
    /// <para>FBox client manager, A FBoxClientManager object can manager multiple box device</para>
    /// </summary>
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        #region HDataDefinition

        /// <summary>添加历史定义
        /// <para>Adds historical definitions</para>
        /// </summary>
        /// <param name="args">添加历史定义请求参数/<para></para>Add historical definition request parameters</param>
        /// <returns>hdfID<para></para>History definition Id</returns>
        public async Task<long> AddHistoryDefinition(AddHDataDefinitionArgs args)
        {
            // The null check must come first because args.BoxNo is read both to find the box and
            // to tag later exceptions.
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // A control-type definition without Control parameters is rejected locally, before any
            // box lookup or network call, so an incomplete request never reaches the server.
            if (args.IsControl && args.Control == null)
            {
                throw new HistoryItemException(args.BoxNo, "Control parameters is null");
            }
            // The box entity supplies the ApiUrl that chooses the server, the BoxUid written into
            // the request and the CurrentSessionId sent with the call, so it is resolved before
            // anything is sent.
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            // A missing accessor for the box's ApiUrl is raised as ArgumentNullException named
            // "accessor", even though the caller never passed such an argument.
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // The caller's BoxId is overwritten with the resolved BoxUid, so the args object is
            // changed in place and the caller sees the new value after the call returns.
            args.BoxId = entity.BoxUid;
            // The returned response is checked against specific codes first, because
            // EnsureSuccessStatusCode would otherwise hide them behind a generic
            // HttpRequestException without the box number or message.
            var message = await accessor.CallServer(_boxProcessHelper.AddHistoryItem, args, entity.CurrentSessionId).ConfigureAwait(false);
            // 490 and 491 are non-standard codes and are cast from int to HttpStatusCode. The
            // codes are all distinct, so the order of these checks does not change which exception
            // is thrown.
            if (message.StatusCode == (HttpStatusCode)490)
            {
                throw new HistoryItemException(args.BoxNo, "History item is exists");
            }
            if (message.StatusCode == HttpStatusCode.Conflict)
            {
                throw new HistoryItemException(args.BoxNo, "History item name is exists");
            }
            if (message.StatusCode == HttpStatusCode.Gone)
            {
                throw new HistoryItemException(args.BoxNo, "box fireware is not support,please update box fireware");
            }
            if (message.StatusCode == (HttpStatusCode)491)
            {
                throw new HistoryItemException(args.BoxNo, "add history item failed");
            }
            // 402 PaymentRequired is reported as the box having reached its history item count
            // limit.
            if (message.StatusCode == HttpStatusCode.PaymentRequired)
            {
                throw new HistoryItemException(args.BoxNo, "history item count exceed the upper limit");
            }
            // Any other non-success code, such as 500, ends here as an HttpRequestException from
            // EnsureSuccessStatusCode.
            message.EnsureSuccessStatusCode();
            // On success the body holds a single long: the id of the new history definition.
            return await message.Content.ReadAsAsync<long>().ConfigureAwait(false);
        }

        /// <summary>更新历史定义
        /// <para>Update history definition</para>
        /// </summary>
        /// <param name="args">更新历史定义请求参数<para></para>Update history definition request parameters</param>
        public async Task UpdateHistoryDefinition(UpdateHDataDefinitionArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // As with adding, BoxId is replaced in the caller's args by the resolved BoxUid before
            // sending.
            args.BoxId = entity.BoxUid;
            var message = await accessor.CallServer(_boxProcessHelper.UpdateHistoryItem, args, entity.CurrentSessionId).ConfigureAwait(false);
            // Only 490, 409 and 410 are mapped here. The 491 and 402 cases handled by
            // AddHistoryDefinition would fall through to EnsureSuccessStatusCode.
            if (message.StatusCode == (HttpStatusCode)490)
            {
                throw new HistoryItemException(args.BoxNo, "History item is exists");
            }
            if (message.StatusCode == HttpStatusCode.Conflict)
            {
                throw new HistoryItemException(args.BoxNo, "History item name is exists");
            }
            if (message.StatusCode == HttpStatusCode.Gone)
            {
                throw new HistoryItemException(args.BoxNo, "box fireware is not support,please update box fireware");
            }
            // Success returns no body to read; the method completes once the status check passes.
            message.EnsureSuccessStatusCode();
        }

        /// <summary>移除历史定义
        /// <para>Remove history definition</para>
        /// </summary>
        /// <param name="args">The arguments.</param>
        public async Task RemoveHistroyDefinition(RemoveHistoryDefinitionArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // Unlike add and update, args.BoxId is not set from the entity here, so the request is
            // sent exactly as the caller built it.
            var message = await accessor.CallServer(_boxProcessHelper.RemoveHistoryItem, args, entity.CurrentSessionId).ConfigureAwait(false);
            if (message.StatusCode == HttpStatusCode.Gone)
            {
                throw new HistoryItemException(args.BoxNo, "box fireware is not support,please update box fireware");
            }
            // 406 NotAcceptable is reported as the box being offline, so a removal can fail even
            // when the definition exists.
            if (message.StatusCode == HttpStatusCode.NotAcceptable)
            {
                throw new HistoryItemException(args.BoxNo, "Box is offine");
            }
            message.EnsureSuccessStatusCode();
        }

        /// <summary>获取历史点数据
        /// <para>Gets the history data.</para>
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public async Task<IList<HistoryData>> GetHistoryDataList(GetHDataArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // This call goes through _mainBoxServerAccessor with no box lookup and no session id,
            // so it does not depend on the box's ApiUrl.
            var message = await _mainBoxServerAccessor.CallServer(_boxProcessHelper.GetHistoryDataList, args).ConfigureAwait(false);
            message.EnsureSuccessStatusCode();
            // The body is read as dynamic, not as a typed list. A JSON null yields null from this
            // method rather than an empty list, so callers must check for both.
            var history = await message.Content.ReadAsAsync<dynamic>().ConfigureAwait(false);
            if (history == null)
            {
                return null;
            }
            IList<HistoryData> historyData = new List<HistoryData>();
            // Each element's short fields t and v are copied into HistoryData; for example
            // {"t":1500000000000,"v":3.5} becomes TimeJsEpoch 1500000000000 and Value 3.5.
            foreach (dynamic sample in history)
            {
                historyData.Add(new HistoryData()
                {
                    TimeJsEpoch = sample.t,
                    Value = sample.v
                });
            }
            return historyData;
        }

        #endregion

        #region HDataDefinitionV2

        /// <summary>获取所有的定义
        /// <para>Get All Hdata definition</para>
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        public async Task<IList<HdataDefinitionDtoV2>> GetHdataDefinitionsV2(BoxArgs args)
        {
            // Reads every V2 history definition of one box; the box is found by BoxNo and queried
            // over its own server.
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // The V2 definition calls use CallServerTyped while the older calls use CallServer; both
            // pass the box session id.
            var message = await accessor.CallServerTyped(_boxProcessHelper.GetHdataDefinitionsV2, args, entity.CurrentSessionId).ConfigureAwait(false);
            // A 400 body carries an error code string that is parsed into ErrorCode. Its
            // description becomes the BoxException message, so the caller gets the server's reason
            // together with the box number.
            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(message).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }
            // 429 means requests are too frequent. It is raised as a plain Exception with no box
            // number attached, so catching BoxException alone will not catch it.
            if (message.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            message.EnsureSuccessStatusCode();
            // The body is a JSON array of definition DTOs for this box.
            return await message.Content.ReadAsAsync<IList<HdataDefinitionDtoV2>>();
        }

        /// <summary>获取多个定义
        /// <para>Get some Hdata definition</para>
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>System.Collections.Generic.IList&lt;ObbeNia.Contract.HdataDefinitionDtoV2&gt;.</returns>
        public async Task<IList<HdataDefinitionDtoV2>> GetSomeHdataDefinitionV2(GetSomeHdataArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // Same flow as reading all definitions, but GetSomeHdataArgsV2 narrows which
            // definitions the server returns.
            var message = await accessor.CallServerTyped(_boxProcessHelper.GetSomeHdataDefinitionV2, args, entity.CurrentSessionId).ConfigureAwait(false);
            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(message).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }
            if (message.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            message.EnsureSuccessStatusCode();
            // Only the definitions the server matched are returned, so the list may be shorter
            // than what was requested.
            return await message.Content.ReadAsAsync<IList<HdataDefinitionDtoV2>>().ConfigureAwait(false);
        }

        /// <summary>添加Hdata定义
        /// <para>Add Hdata definitions</para>
        /// </summary>
        /// <param name="args">The arguments.</param>
        public async Task<IList<long>> AddHdataDefinitionV2(AddHdataDefArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // Several definitions can be added in one request; the server answers with a list of
            // new ids.
            var message = await accessor.CallServerTyped(_boxProcessHelper.AddHdataDefinitionV2, args, entity.CurrentSessionId).ConfigureAwait(false);
            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(message).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }
            if (message.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            message.EnsureSuccessStatusCode();
            // The ids come back in the server's order; nothing here pairs them with the input
            // entries.
            return await message.Content.ReadAsAsync<IList<long>>().ConfigureAwait(false);
        }

        /// <summary>更新Hdata定义
        /// <para>Update Hdata definitions</para>
        /// </summary>
        public async Task UpdateHdataDefinitionV2(UpdateHdataDefArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // The update sends args as given and reads no body; success is shown only by not
            // throwing.
            var message = await accessor.CallServerTyped(_boxProcessHelper.UpdateHdataDefinitionV2, args, entity.CurrentSessionId).ConfigureAwait(false);
            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(message).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }
            if (message.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            message.EnsureSuccessStatusCode();
        }

        /// <summary>删除Hdata定义
        /// <para>Remove Hdata definitions</para>
        /// </summary>
        public async Task RemoveHdataDefinitionV2(RemoveHdataArgsV2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // Removal uses the same error mapping as the other V2 calls: 400 becomes BoxException,
            // 429 becomes a plain Exception, and anything else goes to EnsureSuccessStatusCode.
            var message = await accessor.CallServerTyped(_boxProcessHelper.RemoveHdataDefinitionV2, args, entity.CurrentSessionId).ConfigureAwait(false);

            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(message).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }
            if (message.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            message.EnsureSuccessStatusCode();
        }

        #endregion

        #region HData

        /// <summary>启动连接的盒子
        /// <para>get the Entity of opend box</para>
        /// </summary>
        /// <returns>The Entity of opend box。<para></para>The Entity of opend box</returns>
        public IList<BoxStateEntity> GetBoxState()
        {
            // Builds a snapshot from the cache manager without any server call. Each cached entity
            // is copied into a new BoxStateEntity, so later state changes do not show up in the
            // returned list.
            return _fBoxCacheManager.GetFBoxEntityList().Select(entity => new BoxStateEntity() { BoxNo = entity.BoxNo, State = entity.State }).ToList();
        }

        /// <summary>获取历史数据
        /// <para>Get historical data</para>
        /// </summary>
        /// <param name="args">请求参数<para></para>Request parameters</param>
        /// <returns>返回查询历史数据<para></para>Return query historical data</returns>
        public async Task<IList<HistoryDataV2>> GetHistoryData(HistoryDataQuery args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // The query is rebuilt as GetHdataV2Q1Args, with the box's BoxUid converted to long by
            // Convert.ToInt64. No session id is passed here, unlike GetHistoryData2, and the
            // caller's query object is left unchanged.
            var message = await accessor.CallServer(_boxProcessHelper.GetHdataV2Q1, new GetHdataV2Q1Args(args.BeginTime, args.EndTime, Convert.ToInt64(entity.BoxUid), args.Name, args.Limit)).ConfigureAwait(false);
            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                // As in the V2 definition calls, a 400 error code is parsed and described in a
                // BoxException that carries args.BoxNo.
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(message).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }
            if (message.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            message.EnsureSuccessStatusCode();
            // The body is a list of HistoryDataV2 records matching the name, time range and limit.
            return await message.Content.ReadAsAsync<IList<HistoryDataV2>>().ConfigureAwait(false);
        }

        /// <summary>获取历史数据
        /// <para>Get historical data</para>
        /// </summary>
        /// <param name="args">请求参数<para></para>Request parameters</param>
        /// <returns>返回查询历史数据<para></para>Return query historical data</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<IList<HistoryDataV2>> GetHistoryData2(HistoryDataQuery2 args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // This query selects records by args.Ids instead of by name. BoxNo is used only to
            // choose the server and session and to tag exceptions; it is not part of
            // GetHdataV2Q2Args.
            var message = await accessor.CallServer(_boxProcessHelper.GetHdataV2Q2, new GetHdataV2Q2Args(args.Ids, args.BeginTime, args.EndTime, args.Limit), entity.CurrentSessionId).ConfigureAwait(false);
            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(message).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }
            if (message.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            message.EnsureSuccessStatusCode();
            // Results come back as the same HistoryDataV2 list type that GetHistoryData returns.
            return await message.Content.ReadAsAsync<IList<HistoryDataV2>>().ConfigureAwait(false);
        }

        #endregion

        #region HD3

        /// <summary>
        /// Lists the box's history items with their channels, after the same lookup, call and
        /// status mapping as the V2 definition calls.
        /// </summary>
        public async Task<IList<HdataItem>> GetHdataItems(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // CallServerTyped is given the box session id, as in the other per-box item calls.
            var message = await accessor.CallServerTyped(_boxProcessHelper.GetHdataItems, args, entity.CurrentSessionId);
            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(message).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }
            if (message.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            message.EnsureSuccessStatusCode();
            // After reading the body, each channel that has a DeviceTagMapper gets the mapper's
            // Name set to the channel's TagName, so both names agree. Channels without a mapper
            // are left unchanged.
            var hdataItems = await message.Content.ReadAsAsync<IList<HdataItem>>().ConfigureAwait(false);
            foreach (var hdataItem in hdataItems)
            {
                foreach (HdataChannel channel in hdataItem.Channels)
                {
                    if (channel.DeviceTagMapper != null)
                    {
                        channel.DeviceTagMapper.Name = channel.TagName;
                    }
                }
            }
            return hdataItems;
        }

        /// <summary>
        /// Adds history items in one request and returns the server-assigned ids as a list of long.
        /// </summary>
        public async Task<IList<long>> AddHdataItems(AddHdataItemArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            var message = await accessor.CallServerTyped(_boxProcessHelper.AddHdataItems, args, entity.CurrentSessionId);
            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(message).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }
            if (message.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            message.EnsureSuccessStatusCode();
            // The ids are read straight from the body with no further processing.
            return await message.Content.ReadAsAsync<IList<long>>();
        }

        /// <summary>
        /// Sends the update through the helper's UpdateHdataItem entry and reads no response body.
        /// </summary>
        public async Task UpdateHdataItems(UpdateHdataItemArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // The status handling is the same as for adding: 400 becomes BoxException and 429
            // becomes a plain Exception.
            var message = await accessor.CallServerTyped(_boxProcessHelper.UpdateHdataItem, args, entity.CurrentSessionId);
            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(message).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }
            if (message.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            message.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Removes items through the helper's RemoveHdataItems entry; success shows only as the
        /// absence of an exception.
        /// </summary>
        public async Task RemoveHdataItem(RemoveHdataItemArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            var entity = await GetBoxEntity(args.BoxNo).ConfigureAwait(false);
            var accessor = GetBoxServerAccessor(entity.ApiUrl);
            if (accessor is null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }
            // A failed removal surfaces through the same 400, 429 or EnsureSuccessStatusCode paths
            // as the other item calls.
            var message = await accessor.CallServerTyped(_boxProcessHelper.RemoveHdataItems, args, entity.CurrentSessionId);
            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                var errCode = HttpResponseMessageExtension.ResponseMessageErrorCode(message).ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errCode.ToDescription());
            }
            if (message.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }
            message.EnsureSuccessStatusCode();
        }

        #endregion
    }
}
