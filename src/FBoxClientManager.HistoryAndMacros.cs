/*
 * Forwards history-data and macro-script requests for one box to remote servers and turns the
 * replies into entities. Nearly every public method follows the same path: check the args, load
 * the box entity, get an accessor for its ApiUrl, send a typed call with the box's
 * CurrentSessionId, then map the status codes. A 400 becomes a BoxException, a 429 becomes a plain
 * Exception, and any other failure goes through EnsureSuccessStatusCode. The history methods make
 * two calls. First the box server converts channel names into uids, then _historyServiceAccessor
 * runs the query with those uids. The by-channel reply is streamed through
 * ParseHdataByChannelResult, which pairs its nested arrays with the uid and name lists by
 * position.
 */
namespace ObbeNia
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;

    using ObbeNia.Contract;
    using ObbeNia.Contract.Entity;
    using ObbeNia.NetHttp;

    using Newtonsoft.Json;

    using NodaTime;

    using Nito.AsyncEx;

    /// <summary>FBox server accessor implements.</summary>
    public partial class FBoxClientManager : IFBoxClientManager, IDisposable
    {
        /// <summary>Get the some hdata items.</summary>
        /// <param name="args">args.</param>
        /// <returns>Result.</returns>
        public async Task<IList<HdataItem>> GetSomeHdataItems(GetSomeHdataItemArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // The box entity supplies both the ApiUrl that picks the accessor and the
            // CurrentSessionId sent with the request, so this lookup must come before any call.
            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            // When no accessor comes back for the URL, the method stops here with an
            // ArgumentNullException naming accessor, and no request is sent.
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The caller's args object is passed unchanged as the request payload.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.GetSomeHdataItems, args, box.CurrentSessionId);

            IList<HdataItem> result;

            // On 400 the error code is read from the response message and parsed into ErrorCode.
            // Its description becomes the BoxException message, tagged with the box number.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            // Status 429 (Too Many Requests) is matched by casting the number. It surfaces as a
            // plain Exception carrying the AccessFrequencyFast description, so callers can tell it
            // apart only by message.
            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            // The 400 and 429 checks must run before this line. Otherwise their specific messages
            // would be replaced by the generic HttpRequestException thrown here for any
            // non-success status, such as 500.
            response.EnsureSuccessStatusCode();

            result = await response.Content.ReadAsAsync<IList<HdataItem>>().ConfigureAwait(false);

            // Each channel's TagName is copied into its DeviceTagMapper's Name, but only where a
            // mapper exists. The list is changed in place and then returned.
            foreach (var item in result)
            {
                foreach (var channel in item.Channels)
                {
                    if (channel.DeviceTagMapper != null)
                    {
                        channel.DeviceTagMapper.Name = channel.TagName;
                    }
                }
            }

            return result;
        }

        /// <summary>Gets the history data by row data mapping.</summary>
        /// <param name="args">The box args.</param>
        /// <returns>Return result.</returns>
        public async Task<ByRowHistoryData> GetByRowHistoryData(GetHistoryDataArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The first call asks the box server to turn the item name and channel names into
            // uids. The reply's ChannelsUids is what the history service queries by.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.HdataItemNameConvertUid, new HistoryUidConverToNameArgs() { BoxNo = args.BoxNo, HdataChannelNames = args.HdataChannelNames, HdataItemName = args.HdataItemName }, box.CurrentSessionId);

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

            // ChannelsUids is in the order the server returns it, and that order decides the
            // channel order of the history query.
            var uids = await response.Content.ReadAsAsync<HdataNameConvertUidEntity>().ConfigureAwait(false);

            // The zone id of the machine running this code is taken from NodaTime's TZDB provider
            // (an IANA id such as Asia/Shanghai) and sent as browserLocationTimeZoneId.
            var browserLocationTimeZoneId = DateTimeZoneProviders.Tzdb.GetSystemDefault().Id;

            // Start and end are converted with JsEpochTime. version is fixed at 0, and asRow is 0
            // here while the by-channel method sends 1 to the same endpoint.
            var body = new 
                           {
                               startTime = args.StartTime.JsEpochTime(),
                               endTime = args.EndTime.JsEpochTime(),
                               version = 0,
                               channels = uids.ChannelsUids,
                               limit = args.Limit,
                               searchType = args.TimeRange,
                               asRow = 0,
                               browserLocationTimeZoneId = browserLocationTimeZoneId
                           };

            // This second request goes to the history service accessor, not the box accessor, yet
            // still carries the box's session id.
            var historyResponse = await this._historyServiceAccessor.CallServer(this._boxProcessHelper.GetHdataItemData, body, box.CurrentSessionId);

            // This reply is checked only by EnsureSuccessStatusCode. A 400 or 429 from the history
            // service therefore comes back as an HttpRequestException without ErrorCode mapping.
            historyResponse.EnsureSuccessStatusCode();

            // The whole body is deserialized directly into ByRowHistoryData.
            return await historyResponse.Content.ReadAsAsync<ByRowHistoryData>();
        }

        /// <summary>Gets the history data by channel.</summary>
        /// <param name="args">The box args.</param>
        /// <returns>Return result.</returns>
        public async Task<ByChannelHistoryData> GetByChannelHistoryData(GetHistoryDataArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The uid lookup is the same as in GetByRowHistoryData. The uid list gets a second use
            // here: it also labels the parsed channels.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.HdataItemNameConvertUid, new HistoryUidConverToNameArgs() { BoxNo = args.BoxNo, HdataChannelNames = args.HdataChannelNames, HdataItemName = args.HdataItemName }, box.CurrentSessionId);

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

            var uids = await response.Content.ReadAsAsync<HdataNameConvertUidEntity>().ConfigureAwait(false);

            // The time zone is again the local system default from TZDB.
            var browserLocationTimeZoneId = DateTimeZoneProviders.Tzdb.GetSystemDefault().Id;

            // The only differences from the by-row body are asRow = 1 and the shorthand
            // browserLocationTimeZoneId member, which serializes under the same name.
            var body = new
                           {
                               startTime = args.StartTime.JsEpochTime(),
                               endTime = args.EndTime.JsEpochTime(),
                               version = 0,
                               channels = uids.ChannelsUids,
                               limit = args.Limit,
                               searchType = args.TimeRange,
                               asRow = 1,
                               browserLocationTimeZoneId
                           };

            // The same GetHdataItemData endpoint is used as for rows. Only asRow and the way the
            // reply is read differ.
            var historyResponse = await this._historyServiceAccessor.CallServer(this._boxProcessHelper.GetHdataItemData, body, box.CurrentSessionId);

            historyResponse.EnsureSuccessStatusCode();

            // The reply is read as a stream and parsed token by token instead of being
            // deserialized whole. Disposing the StreamReader also closes the content stream.
            using (var sr = new StreamReader(await historyResponse.Content.ReadAsStreamAsync()))
            {
                // Both lists are matched to the reply's channel arrays by index. The nth array
                // takes the nth uid and the nth requested name.
                return ParseHdataByChannelResult(sr, uids.ChannelsUids, args.HdataChannelNames);
            }
        }

        /// <summary>Export data to csv.</summary>
        /// <param name="args">args.</param>
        /// <returns>Return result.</returns>
        public async Task<Stream> ExportHistoryDataCsv(ExportHistoryDataCsvArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The export resolves uids the same way before building the CSV request.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.HdataItemNameConvertUid, new HistoryUidConverToNameArgs() { BoxNo = args.BoxNo, HdataChannelNames = args.HdataChannelNames, HdataItemName = args.HdataItemName }, box.CurrentSessionId);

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

            var uids = await response.Content.ReadAsAsync<HdataNameConvertUidEntity>().ConfigureAwait(false);

            var browserLocationTimeZoneId = DateTimeZoneProviders.Tzdb.GetSystemDefault().Id;

            // Unlike the query bodies, this one sends the channel names alongside the uids and
            // fixed dataType and exportType values, with no limit or searchType.
            var body = new
                           {
                               startTime = args.StartTime.JsEpochTime(),
                               endTime = args.EndTime.JsEpochTime(),
                               version = 0,
                               channels = uids.ChannelsUids,
                               names = args.HdataChannelNames,
                               dataType = 3,
                               browserLocationTimeZoneId,
                               exportType = 1
                           };

            // The export goes to ExportHdataChannelsCsvData on the history service with the box's
            // session id.
            var result = await this._historyServiceAccessor.CallServer(this._boxProcessHelper.ExportHdataChannelsCsvData, body, box.CurrentSessionId);

            result.EnsureSuccessStatusCode();

            // The content stream is returned unread, so the caller owns it and should dispose it
            // after consuming the CSV.
            return await result.Content.ReadAsStreamAsync();
        }

        /// <summary>Gets the log of the hook box</summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="boxNo">The box no.</param>
        /// <returns>The logs.</returns>
        public async Task<IList<BoxStateLog>> GetBoxStateLog(DateTime startTime, DateTime endTime, int limit, string boxNo)
        {
            // No box entity is looked up here and no session id is passed to CallServer. The box
            // number travels only inside the request body, with both times converted by
            // JsEpochTime.
            var hboxStateLogReqData = new
                           {
                               startTime = startTime.JsEpochTime(),
                               endTime = endTime.JsEpochTime(),
                               limit = limit,
                               boxNo = boxNo
                           };

            // The request goes straight to the history service accessor, whatever server the box
            // itself uses.
            var response = await this._historyServiceAccessor.CallServer(this._boxProcessHelper.GetBoxStateLog, hboxStateLogReqData);

            // The body is deserialized into the log list without any of the status checks the
            // other methods make.
            return await response.Content.ReadAsAsync<IList<BoxStateLog>>();
        }

        /// <summary>Parses the hdata container response message.</summary>
        /// <param name="sr">TextReader Instance.</param>
        /// <param name="chanIds">Channel identity list.</param>
        /// <param name="chanNames">Channel name list.</param>
        /// <returns>Returns the reading result <see cref="ByChannelHistoryData" /></returns>
        private static ByChannelHistoryData ParseHdataByChannelResult(TextReader sr, IList<long> chanIds, IList<string> chanNames)
        {
            // The result starts with an empty channel list, and every early exit below returns
            // whatever was collected so far. Truncated or unexpected input therefore gives a
            // partial result instead of an exception from this method.
            var dataSet = new ByChannelHistoryData { Channels = new List<HdataChannelData>() };

            using (var jsonReader = new JsonTextReader(sr))
            {
                // The first token must open the outer array. An empty stream leaves TokenType at
                // None, and an object or null gives another token; both return an empty data set.
                jsonReader.Read();
                if (jsonReader.TokenType != JsonToken.StartArray)
                {
                    return dataSet;
                }

                // chanIndex counts completed channel arrays and selects the matching uid and name.
                var chanIndex = 0;
                while (jsonReader.Read())
                {
                    // Inside the outer array each channel is itself an array. Any other token,
                    // normally the outer EndArray, ends parsing.
                    if (jsonReader.TokenType != JsonToken.StartArray)
                    {
                        break;
                    }

                    var channel = new List<Hdata>();
                    // The channel is added before its points are read, so a channel cut short
                    // still appears with the points read so far. ElementAtOrDefault yields Id 0
                    // and a null Name when the reply has more channel arrays than the lists have
                    // entries.
                    dataSet.Channels.Add(new HdataChannelData { Data = channel, Id = chanIds.ElementAtOrDefault(chanIndex), Name = chanNames.ElementAtOrDefault(chanIndex) });

                    // items
                    while (jsonReader.Read())
                    {
                        // Each point is a nested array. A non-StartArray token, normally the
                        // channel's EndArray, ends this channel's point loop.
                        if (jsonReader.TokenType != JsonToken.StartArray)
                        {
                            break;
                        }

                        // {"timeStrap"}
                        if (!jsonReader.Read())
                        {
                            return dataSet;
                        }

                        DateTime timestamp;
                        // The timestamp may be an integer or a string. For example,
                        // [1700000000000, 21.5] gives FromJsEpochTime(1700000000000) and a value
                        // of 21.5, read as a double. A non-numeric string makes Convert.ToInt64
                        // throw FormatException.
                        if (jsonReader.TokenType == JsonToken.Integer || jsonReader.TokenType == JsonToken.String)
                        {
                            timestamp = Convert.ToInt64(jsonReader.Value).FromJsEpochTime();
                        }
                        else
                        {
                            return dataSet;
                        }

                        // {"val"}
                        if (!jsonReader.Read())
                        {
                            return dataSet;
                        }

                        // A point holding only a timestamp, such as [1700000000000], stops parsing
                        // of the whole reply and that timestamp is dropped.
                        if (jsonReader.TokenType == JsonToken.EndArray)
                        {
                            return dataSet;
                        }

                        // Value is the raw token value: long for whole numbers, double for
                        // decimals, string, bool, or null for JSON null.
                        var val = jsonReader.Value;
                        channel.Add(new Hdata(timestamp, val));

                        if (!jsonReader.Read())
                        {
                            return dataSet;
                        }

                        // A point must have exactly two elements. A third element ends all
                        // parsing, though the point just added is kept.
                        if (jsonReader.TokenType != JsonToken.EndArray)
                        {
                            return dataSet;
                        }
                    }

                    // After the point loop the token must close the channel. Anything else returns
                    // without advancing chanIndex.
                    if (jsonReader.TokenType != JsonToken.EndArray)
                    {
                        return dataSet;
                    }

                    // The index moves on only after a well-formed channel, which keeps uids and
                    // names aligned with array positions.
                    chanIndex++;
                }
            }

            // This is reached when the outer array closes normally or the reader runs out of
            // tokens.
            return dataSet;
        }

        /// <summary>Gets the all macro scripts.</summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The <see cref="MacroScript" /> list.</returns>
        public async Task<IList<MacroScript>> GetAllMacroScripts(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // Macro requests use the box accessor with the session id, and unlike the history
            // calls they are awaited with ConfigureAwait(false).
            var response = await accessor.CallServerTyped(this._boxProcessHelper.GetAllMacroScripts, args, box.CurrentSessionId).ConfigureAwait(false);

            // In the macro methods a 404 is checked first and becomes BoxServerUnSupportException.
            // In the history methods a 404 instead falls through to EnsureSuccessStatusCode.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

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

            // The reply body is read as the full list of MacroScript entries.
            return await response.Content.ReadAsAsync<IList<MacroScript>>();
        }

        /// <summary>Gets the single macro script.</summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The script.</returns>
        public async Task<MacroScript> GetSingleMacroScripts(GetSingleMacroScriptArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The args object, including whatever identifies the wanted script, is sent unchanged.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.GetSingleMacroScript, args, box.CurrentSessionId).ConfigureAwait(false);

            // A 404 raises BoxServerUnSupportException here too, so a missing endpoint and any
            // other 404 reply cannot be told apart.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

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

            // A single MacroScript is deserialized from the body.
            return await response.Content.ReadAsAsync<MacroScript>();
        }

        /// <summary>Add the macro script.</summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The result.</returns>
        public async Task<long> AddMacroScript(AddMacroScriptArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The add request is sent with the same status-code handling as the other macro calls.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.AddMacroScript, args, box.CurrentSessionId).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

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

            // The body is read as one long value and returned as it is.
            return await response.Content.ReadAsAsync<long>();
        }

        /// <summary>Update the macro script.</summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The task.</returns>
        public async Task UpdateMacroScript(UpdateMacroScriptArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // No reply body is read, so a normal return means only that every status check passed.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.UpdateMacroScript, args, box.CurrentSessionId).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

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

        /// <summary>Remove the macro script.</summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The remow.</returns>
        public async Task RemoveMacroScript(RemoveMacroScriptArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // Removal follows the same checks as update, and success is signalled by returning
            // without an exception.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.RemoveMacroScript, args, box.CurrentSessionId).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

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

        /// <summary>Gets the execution plans.</summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The execution plans.</returns>
        public async Task<IList<MacroExecutePlan>> GetMacroExecutePlans(BoxArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The execute-plan list is fetched with the same 404, 400 and 429 handling as the
            // script calls.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.GetMacroExecutePlans, args, box.CurrentSessionId).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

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

            // The body is deserialized into the list of MacroExecutePlan entries.
            return await response.Content.ReadAsAsync<IList<MacroExecutePlan>>();
        }

        /// <summary>Gets the single execute plan.</summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The singe execute plan.</returns>
        public async Task<MacroExecutePlan> GetSingleExecutePlan(GetSingleExecutePlanArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The request goes to GetSingleMacroExecutePlan with the args unchanged.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.GetSingleMacroExecutePlan, args, box.CurrentSessionId).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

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

            // A single MacroExecutePlan is read from the body.
            return await response.Content.ReadAsAsync<MacroExecutePlan>();
        }

        /// <summary>Add the macro execute plan.</summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The result.</returns>
        public async Task<long> AddExecutePlan(AddExecutePlanArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // Adding a plan mirrors AddMacroScript, using the AddMacroExecutePlan endpoint.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.AddMacroExecutePlan, args, box.CurrentSessionId).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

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

            // As with scripts, the body is read as one long value.
            return await response.Content.ReadAsAsync<long>();
        }

        /// <summary>Update the macro execute plan.</summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The task.</returns>
        public async Task UpdateExecutePlan(UpdateExecutePlanArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var box = await this.GetBoxEntity(args.BoxNo).ConfigureAwait(false);

            // get box server accessor.
            var accessor = this.GetBoxServerAccessor(box.ApiUrl);
            if (accessor == null)
            {
                throw new ArgumentNullException(nameof(accessor));
            }

            // The update goes through UpdateMacorExecutePlan, and like the other updates its
            // result is only the absence of an exception.
            var response = await accessor.CallServerTyped(this._boxProcessHelper.UpdateMacorExecutePlan, args, box.CurrentSessionId).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new BoxServerUnSupportException();
            }

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorCode = response.ResponseMessageErrorCode().ParseEnum<ErrorCode>();
                throw new BoxException(args.BoxNo, errorCode.ToDescription());
            }

            if (response.StatusCode == (HttpStatusCode)429)
            {
                throw new Exception(ErrorCode.AccessFrequencyFast.ToDescription());
            }

            // Any status not matched above, apart from success, throws HttpRequestException here.
            response.EnsureSuccessStatusCode();
        }
    }
}
