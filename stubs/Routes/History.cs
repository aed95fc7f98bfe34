/*
 * Keeps history definitions and history items, whose channels record samples, and serves them on
 * the comm, main and history servers. Both lists load once from the seed's history section on
 * first access, under the state lock. OnValueWritten adds a sample, stamped with the current UTC
 * milliseconds, to every channel of the box whose TagName, or Name when TagName is null, matches
 * the written point. Routes find boxes by id, or by box number through HistoryBox, and answer
 * coded errors when a box, item or channel is missing or a name is already used in the box.
 * HistoryInRange filters samples to an inclusive time range with an optional limit, and
 * HistoryTable joins channels into rows by distinct time. The CSV export formats those rows in the
 * requested time zone, falling back to UTC, and HistoryV1 rebuilds the first API's definition
 * shape, filling absent fields with 0, or null for text fields.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;

namespace CloudStandIn
{
    /// <summary>One recorded value: its time in JS epoch milliseconds and the value as text.</summary>
    public record HistorySample(long T, string V);

    /// <summary>
    /// What records samples: a history definition (Def holds its fields as the add call sends
    /// them) or a channel of a history item. It records the box's point named TagName, else Name.
    /// </summary>
    public class HistoryChannel
    {
        public long Id { get; set; }
        public long BoxId { get; set; }
        public string Name { get; set; }
        public string TagName { get; set; }
        public JsonNode DeviceTagMapper { get; set; }
        public JsonObject Def { get; set; }
        public List<HistorySample> Samples { get; set; } = new List<HistorySample>();
    }

    public class HistoryItemRecord
    {
        public long Id { get; set; }
        public long BoxId { get; set; }
        public string Name { get; set; }
        public List<HistoryChannel> Channels { get; set; }
    }

    public record HistoryDefinitionV2Body(long Id, string Name);

    public record HistoryItemKeys(List<long> Ids, List<string> Names);

    public record HistoryConvertBody(string Name, List<string> Cnames);

    public record HistoryQueryBody(List<long> Ids, long BeginTime, long EndTime, int Limit);

    public record HistoryGetBody(long StartTime, long EndTime, List<long> Channels, int Limit, int AsRow, List<string> Names,
        string BrowserLocationTimeZoneId);

    public partial class CloudState
    {
        private List<HistoryChannel> _historyDefinitions;
        private List<HistoryItemRecord> _historyItems;

        /// <summary>The history definitions of all boxes (first and V2 API).</summary>
        public List<HistoryChannel> HistoryDefinitions
        {
            get
            {
                LoadHistory();
                return _historyDefinitions;
            }
        }

        /// <summary>The history items (with channels) of all boxes.</summary>
        public List<HistoryItemRecord> HistoryItems
        {
            get
            {
                LoadHistory();
                return _historyItems;
            }
        }

        /// <summary>Everything that records samples: definitions and item channels.</summary>
        public IEnumerable<HistoryChannel> HistoryChannels()
        {
            return HistoryDefinitions.Concat(HistoryItems.SelectMany(i => i.Channels));
        }

        partial void OnValueWritten(BoxRecord box, long dmonUid, string name, string value)
        {
            lock (this)
            {
                var t = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                foreach (var channel in HistoryChannels().Where(c => c.BoxId == box.Id && (c.TagName ?? c.Name) == name))
                {
                    channel.Samples.Add(new HistorySample(t, value));
                }
            }
        }

        private void LoadHistory()
        {
            lock (this)
            {
                if (_historyDefinitions != null)
                {
                    return;
                }
                var seed = Seed["history"];
                _historyDefinitions = seed["definitions"].AsArray().Select(d => new HistoryChannel
                {
                    Id = (long)d["uid"],
                    BoxId = (long)d["boxId"],
                    Name = (string)d["name"],
                    Def = d.AsObject(),
                    Samples = HistorySamples(d["samples"])
                }).ToList();
                _historyItems = seed["items"].AsArray().Select(i => new HistoryItemRecord
                {
                    Id = (long)i["id"],
                    BoxId = (long)i["boxId"],
                    Name = (string)i["name"],
                    Channels = i["channels"].AsArray().Select(c => new HistoryChannel
                    {
                        Id = (long)c["id"],
                        BoxId = (long)i["boxId"],
                        Name = (string)c["name"],
                        TagName = (string)c["tagName"],
                        Samples = HistorySamples(c["samples"])
                    }).ToList()
                }).ToList();
            }
        }

        private static List<HistorySample> HistorySamples(JsonNode samples)
        {
            return samples.AsArray().Select(s => new HistorySample((long)s[0], s[1].ToString())).ToList();
        }
    }

    /// <summary>History definitions, items and data on the comm, main and history servers.</summary>
    public static partial class Routes
    {
        private static readonly string[] HistoryTexts = { "desc", "mainAddr", "ip" };

        static partial void MapHistory(Api api)
        {
            var state = api.State;

            // First API: definitions on the comm server, data by uid on the main server.
            api.Box.MapGet("box/{boxId}/hdata/def", (long boxId) =>
            {
                lock (state)
                {
                    return state.FindBox(boxId) == null
                        ? Results.NotFound()
                        : Results.Json(state.HistoryDefinitions.Where(d => d.BoxId == boxId).Select(HistoryV1).ToList());
                }
            });

            api.Box.MapPut("hdata/def", ([FromBody] JsonObject body) =>
            {
                lock (state)
                {
                    var box = state.FindBox((long)body["boxId"]);
                    var name = (string)body["name"];
                    if (box == null)
                    {
                        return Results.NotFound();
                    }
                    if (state.HistoryDefinitions.Any(d => d.BoxId == box.Id && d.Name == name))
                    {
                        return Results.Conflict();
                    }
                    var definition = new HistoryChannel { Id = state.NextId(), BoxId = box.Id, Name = name, Def = body };
                    state.HistoryDefinitions.Add(definition);
                    return Results.Json(definition.Id);
                }
            });

            api.Box.MapPost("hdata/def", ([FromBody] JsonObject body) =>
            {
                lock (state)
                {
                    var definition = state.HistoryDefinitions.FirstOrDefault(d => d.Id == (long)body["uid"]);
                    var name = (string)body["name"];
                    if (definition == null)
                    {
                        return Results.NotFound();
                    }
                    if (state.HistoryDefinitions.Any(d => d != definition && d.BoxId == definition.BoxId && d.Name == name))
                    {
                        return Results.Conflict();
                    }
                    definition.Name = name;
                    definition.Def = body;
                    return Results.Ok();
                }
            });

            api.Box.MapDelete("hdata/def/{uid}", (long uid) =>
            {
                lock (state)
                {
                    return state.HistoryDefinitions.RemoveAll(d => d.Id == uid) == 0 ? Results.NotFound() : Results.Ok();
                }
            });

            api.Main.MapGet("hdata/{uid}", (long uid, long begin, long end, int limit) =>
            {
                lock (state)
                {
                    var channel = state.HistoryChannels().FirstOrDefault(c => c.Id == uid);
                    return channel == null
                        ? Results.NotFound()
                        : Results.Json(HistoryInRange(channel, begin, end, limit).Select(s => new { t = s.T, v = s.V }).ToList());
                }
            });

            // V2 definitions, by box number.
            api.Box.MapGet("v2/box/hdefs", (string boxNo) => HistoryBox(state, boxNo, box =>
                Results.Json(state.HistoryDefinitions.Where(d => d.BoxId == box.Id).Select(d => new { id = d.Id, name = d.Name }).ToList())));

            api.Box.MapPost("v2/box/hdata/get", (string boxNo, [FromBody] List<long> ids) => HistoryBox(state, boxNo, box =>
                Results.Json(state.HistoryDefinitions.Where(d => d.BoxId == box.Id && ids.Contains(d.Id)).Select(d => new { id = d.Id, name = d.Name }).ToList())));

            api.Box.MapPut("v2/box/hdata", (string boxNo, [FromBody] List<HistoryDefinitionV2Body> definitions) => HistoryBox(state, boxNo, box =>
            {
                if (definitions.Any(n => state.HistoryDefinitions.Any(d => d.BoxId == box.Id && d.Name == n.Name)))
                {
                    return Coded("HistoryItemNameHasUsed");
                }
                var added = definitions.Select(n => new HistoryChannel { Id = state.NextId(), BoxId = box.Id, Name = n.Name, Def = new JsonObject() }).ToList();
                state.HistoryDefinitions.AddRange(added);
                return Results.Json(added.Select(d => d.Id).ToList());
            }));

            api.Box.MapPost("v2/box/hdata", (string boxNo, [FromBody] List<HistoryDefinitionV2Body> definitions) => HistoryBox(state, boxNo, box =>
            {
                var mine = state.HistoryDefinitions.Where(d => d.BoxId == box.Id).ToList();
                if (definitions.Any(n => mine.All(d => d.Id != n.Id)))
                {
                    return Coded("HistoryItemNotExists");
                }
                if (definitions.Any(n => mine.Any(d => d.Id != n.Id && d.Name == n.Name)))
                {
                    return Coded("HistoryItemNameHasUsed");
                }
                foreach (var n in definitions)
                {
                    mine.First(d => d.Id == n.Id).Name = n.Name;
                }
                return Results.Ok();
            }));

            api.Box.MapPost("v2/box/hdata/del", (string boxNo, [FromBody] List<long> ids) => HistoryBox(state, boxNo, box =>
            {
                if (ids.Any(id => !state.HistoryDefinitions.Any(d => d.BoxId == box.Id && d.Id == id)))
                {
                    return Coded("HistoryItemNotExists");
                }
                state.HistoryDefinitions.RemoveAll(d => ids.Contains(d.Id));
                return Results.Ok();
            }));

            // History data on the comm server: by name within a box, or by channel ids.
            api.Box.MapGet("v2/box/{boxId}/hdata/data", (long boxId, long beginTime, long endTime, int limit, string name) =>
            {
                lock (state)
                {
                    var channels = state.HistoryChannels().Where(c => c.BoxId == boxId && c.Name == name).ToList();
                    return channels.Count == 0 ? Coded("HistoryItemNotExists") : Results.Json(HistoryDataV2(channels, beginTime, endTime, limit));
                }
            });

            api.Box.MapPost("v2/hdata/data", ([FromBody] HistoryQueryBody query) =>
            {
                lock (state)
                {
                    var channels = query.Ids.Select(id => state.HistoryChannels().FirstOrDefault(c => c.Id == id)).ToList();
                    return channels.Contains(null)
                        ? Coded("HdataChannelsNotExists")
                        : Results.Json(HistoryDataV2(channels, query.BeginTime, query.EndTime, query.Limit));
                }
            });

            // History items (with channels), by box number.
            api.Box.MapGet("v2/hdataitems", (string boxNo) => HistoryBox(state, boxNo, box =>
                Results.Json(state.HistoryItems.Where(i => i.BoxId == box.Id).Select(HistoryItemJson).ToList())));

            api.Box.MapPost("v2/hdataitems/get", (string boxNo, [FromBody] HistoryItemKeys keys) => HistoryBox(state, boxNo, box =>
                Results.Json(state.HistoryItems.Where(i => i.BoxId == box.Id && HistoryKeyed(keys, i)).Select(HistoryItemJson).ToList())));

            api.Box.MapPut("v2/hdataitems", (string boxNo, [FromBody] List<HistoryItemRecord> items) => HistoryBox(state, boxNo, box =>
            {
                if (items.Any(n => state.HistoryItems.Any(i => i.BoxId == box.Id && i.Name == n.Name)))
                {
                    return Coded("HistoryItemNameHasUsed");
                }
                foreach (var item in items)
                {
                    item.Id = state.NextId();
                    item.BoxId = box.Id;
                    item.Channels ??= new List<HistoryChannel>();
                    foreach (var channel in item.Channels)
                    {
                        channel.Id = state.NextId();
                        channel.BoxId = box.Id;
                    }
                }
                state.HistoryItems.AddRange(items);
                return Results.Json(items.Select(i => i.Id).ToList());
            }));

            api.Box.MapPost("v2/hdataitems", (string boxNo, [FromBody] List<HistoryItemRecord> items) => HistoryBox(state, boxNo, box =>
            {
                var mine = state.HistoryItems.Where(i => i.BoxId == box.Id).ToList();
                if (items.Any(n => mine.All(i => i.Id != n.Id)))
                {
                    return Coded("HdataItemNotExists");
                }
                if (items.Any(n => mine.Any(i => i.Id != n.Id && i.Name == n.Name)))
                {
                    return Coded("HistoryItemNameHasUsed");
                }
                foreach (var n in items)
                {
                    // The channels sent replace the item's; a channel sent with its id keeps its samples.
                    var item = mine.First(i => i.Id == n.Id);
                    item.Name = n.Name;
                    item.Channels = (n.Channels ?? new List<HistoryChannel>()).Select(c =>
                    {
                        var kept = item.Channels.FirstOrDefault(o => o.Id == c.Id);
                        c.Id = kept?.Id ?? state.NextId();
                        c.BoxId = box.Id;
                        c.Samples = kept?.Samples ?? c.Samples;
                        return c;
                    }).ToList();
                }
                return Results.Ok();
            }));

            api.Box.MapPost("v2/hdataitems/del", (string boxNo, [FromBody] HistoryItemKeys keys) => HistoryBox(state, boxNo, box =>
            {
                var mine = state.HistoryItems.Where(i => i.BoxId == box.Id).ToList();
                if ((keys.Ids ?? new List<long>()).Any(id => mine.All(i => i.Id != id))
                    || (keys.Names ?? new List<string>()).Any(name => mine.All(i => i.Name != name)))
                {
                    return Coded("HdataItemNotExists");
                }
                state.HistoryItems.RemoveAll(i => i.BoxId == box.Id && HistoryKeyed(keys, i));
                return Results.Ok();
            }));

            api.Box.MapPost("v2/hdataitem/convertuid", (string boxNo, [FromBody] HistoryConvertBody body) => HistoryBox(state, boxNo, box =>
            {
                var item = state.HistoryItems.FirstOrDefault(i => i.BoxId == box.Id && i.Name == body.Name);
                if (item == null)
                {
                    return Coded("HdataItemNotExists");
                }
                var channels = (body.Cnames ?? item.Channels.Select(c => c.Name).ToList())
                    .Select(name => item.Channels.FirstOrDefault(c => c.Name == name)).ToList();
                return channels.Contains(null)
                    ? Coded("HdataChannelsNotExists")
                    : Results.Json(new { channelsUids = channels.Select(c => c.Id).ToList() });
            }));

            // History server: data by channel uids, by row (asRow 0) or as per-channel [t, v] arrays
            // (asRow 1), and the CSV export.
            api.History.MapPost("v2/hdata/get", ([FromBody] HistoryGetBody body) =>
            {
                lock (state)
                {
                    var channels = body.Channels.Select(id => state.HistoryChannels().FirstOrDefault(c => c.Id == id)).ToList();
                    if (channels.Contains(null))
                    {
                        return Results.NotFound();
                    }
                    if (body.AsRow == 1)
                    {
                        return Results.Json(channels.Select(c => HistoryInRange(c, body.StartTime, body.EndTime, body.Limit)
                            .Select(s => new object[] { s.T, s.V }).ToList()).ToList());
                    }
                    return Results.Json(new { rows = HistoryTable(channels, body.StartTime, body.EndTime, body.Limit) });
                }
            });

            api.History.MapGet("v2/hdata", (string json) =>
            {
                var body = JsonSerializer.Deserialize<HistoryGetBody>(json, StandIn.Json);
                lock (state)
                {
                    var channels = body.Channels.Select(id => state.HistoryChannels().FirstOrDefault(c => c.Id == id)).ToList();
                    if (channels.Contains(null))
                    {
                        return Results.NotFound();
                    }
                    var zone = TimeZoneInfo.TryFindSystemTimeZoneById(body.BrowserLocationTimeZoneId ?? "UTC", out var found) ? found : TimeZoneInfo.Utc;
                    var csv = new StringBuilder("time");
                    foreach (var name in body.Names ?? channels.Select(c => c.Name).ToList())
                    {
                        csv.Append(',').Append(HistoryCsv(name));
                    }
                    csv.Append("\r\n");
                    foreach (var row in HistoryTable(channels, body.StartTime, body.EndTime, 0))
                    {
                        var time = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds((long)row[0]), zone);
                        csv.Append(time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                        foreach (var value in row.Skip(1))
                        {
                            csv.Append(',').Append(HistoryCsv((string)value));
                        }
                        csv.Append("\r\n");
                    }
                    return Results.Text(csv.ToString(), "text/csv", Encoding.UTF8);
                }
            });
        }

        private static IResult HistoryBox(CloudState state, string boxNo, Func<BoxRecord, IResult> answer)
        {
            lock (state)
            {
                var box = state.FindBox(boxNo);
                return box == null ? Coded("BoxNotFound") : answer(box);
            }
        }

        /// <summary>The channel's samples inside [begin, end], oldest first, at most limit (0: all).</summary>
        private static IEnumerable<HistorySample> HistoryInRange(HistoryChannel channel, long begin, long end, int limit)
        {
            var samples = channel.Samples.Where(s => s.T >= begin && s.T <= end).OrderBy(s => s.T);
            return limit > 0 ? samples.Take(limit) : samples;
        }

        /// <summary>One row per time any channel has a sample: [t, value of each channel or null].</summary>
        private static List<List<object>> HistoryTable(List<HistoryChannel> channels, long begin, long end, int limit)
        {
            var times = channels.SelectMany(c => HistoryInRange(c, begin, end, 0)).Select(s => s.T).Distinct().OrderBy(t => t);
            return (limit > 0 ? times.Take(limit) : times)
                .Select(t => new List<object> { t }.Concat(channels.Select(c => c.Samples.LastOrDefault(s => s.T == t)?.V)).ToList())
                .ToList();
        }

        private static List<object> HistoryDataV2(List<HistoryChannel> channels, long begin, long end, int limit)
        {
            return channels.SelectMany(c => HistoryInRange(c, begin, end, limit).Select(s => (object)new
            {
                id = c.Id,
                name = c.Name,
                timestamp = DateTimeOffset.FromUnixTimeMilliseconds(s.T).UtcDateTime,
                value = s.V
            })).ToList();
        }

        /// <summary>A definition as the first API answers it; fields the definition lacks are 0 or null.</summary>
        private static JsonObject HistoryV1(HistoryChannel definition)
        {
            var result = HistoryPick(definition.Def, "dataType desc period=recordingPeriod intDigits fracDigits");
            result["uid"] = definition.Id;
            result["name"] = definition.Name;
            result["hasCtrl"] = (bool?)definition.Def["isControl"] ?? false;
            result["src"] = HistoryPick(definition.Def,
                "deviceId mainAddr=mainAddress subIndex subAddr=subAddress stationNo regId regWidth ip port portNo serverId=serviceId");
            result["ctrl"] = HistoryPick(definition.Def["control"] as JsonObject,
                "serverId=serviceId port deviceId mainAddr=mainAddress regId regWidth stationNo ctrlType=statue subIndex subAddr=subAddress dataType ip portNo");
            return result;
        }

        /// <summary>Copies fields named "answer=stored" (or "name" for both) from a stored definition.</summary>
        private static JsonObject HistoryPick(JsonObject from, string fields)
        {
            var result = new JsonObject();
            foreach (var field in fields.Split(' '))
            {
                var names = field.Split('=');
                result[names[0]] = from?[names[^1]]?.DeepClone() ?? (HistoryTexts.Contains(names[0]) ? null : JsonValue.Create(0));
            }
            return result;
        }

        private static object HistoryItemJson(HistoryItemRecord item)
        {
            return new
            {
                id = item.Id,
                name = item.Name,
                channels = item.Channels.Select(c => new { id = c.Id, name = c.Name, tagName = c.TagName, deviceTagMapper = c.DeviceTagMapper }).ToList()
            };
        }

        private static bool HistoryKeyed(HistoryItemKeys keys, HistoryItemRecord item)
        {
            return keys.Ids?.Contains(item.Id) == true || keys.Names?.Contains(item.Name) == true;
        }

        private static string HistoryCsv(string value)
        {
            return value != null && (value.Contains(',') || value.Contains('"')) ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
    }
}
