/*
 * Keeps written point values in the shared CloudState and maps the HTTP routes that write them.
 * Every write ends in WriteDmon, which checks in this order that the box exists, is online, owns
 * the point and that the point is not read-only, then stores the value under the state lock,
 * pushes dMonUpdateValue through BoxHub, calls OnValueWritten and answers 200 or a numeric error
 * code. V2 single and bit writes also answer 429 when DmonWriteTooSoon finds the point was written
 * within MinDmonWriteInterval, and it records the time of each write it lets through. Multi-box
 * requests are stored under ids from an incrementing counter, so their log can be read and their
 * failed items retried as a new request. Control groups come from the seed through LoadWrites,
 * which Map calls before mapping any route, and each group's last write records can be replayed
 * one by one by Uid.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;

namespace CloudStandIn
{
    /// <summary>One write of a multi-box request or of a control group, with its outcome (an error code number, 200 when written).</summary>
    public class DmonWriteRecord
    {
        public long Uid { get; set; }
        public string BoxNo { get; set; }
        public long DmonId { get; set; }
        public string Value { get; set; }
        public int Result { get; set; }
    }

    public class ControlGroupRecord
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public List<DmonWriteRecord> Items { get; set; }
    }

    /// <summary>The outcome of a write: 200 when written, otherwise the number of the error code.</summary>
    public static class WriteOutcome
    {
        public const int Written = 200, BoxOffLine = 10001, BoxNotFound = 10010, DMonItemNotExists = 20008, DMonItemCannotWrite = 20009;
    }

    /// <summary>Written values: the write itself, the multi-box requests and the control groups' last writes.</summary>
    public partial class CloudState
    {
        private int _nextRequestId;

        public TimeSpan MinDmonWriteInterval { get; set; }
        public Dictionary<long, DateTime> LastDmonWrites { get; } = new Dictionary<long, DateTime>();
        public Dictionary<int, List<DmonWriteRecord>> MultiWrites { get; } = new Dictionary<int, List<DmonWriteRecord>>();
        public List<ControlGroupRecord> ControlGroups { get; } = new List<ControlGroupRecord>();
        public Dictionary<long, List<DmonWriteRecord>> LastControlWrites { get; } = new Dictionary<long, List<DmonWriteRecord>>();

        public void LoadWrites()
        {
            var writes = Seed["writes"];
            MinDmonWriteInterval = TimeSpan.FromMilliseconds((int?)writes?["minWriteIntervalMs"] ?? 0);
            foreach (var group in writes?["controlGroups"]?.AsArray() ?? new JsonArray())
            {
                ControlGroups.Add(group.Deserialize<ControlGroupRecord>(StandIn.Json));
            }
        }

        /// <summary>Writes a point's value: pushes it to the box hub's clients and answers the outcome.</summary>
        public int WriteDmon(BoxRecord box, long dmonUid, string value)
        {
            if (box == null)
            {
                return WriteOutcome.BoxNotFound;
            }
            if (box.ConnectionState != Online)
            {
                return WriteOutcome.BoxOffLine;
            }
            var point = FindDmon(dmonUid);
            if (point == null || point.BoxId != box.Id)
            {
                return WriteOutcome.DMonItemNotExists;
            }
            if (point.Privilege == DmonRecord.ReadOnly)
            {
                return WriteOutcome.DMonItemCannotWrite;
            }
            lock (this)
            {
                point.Value = value;
            }
            BoxHub.Push("dMonUpdateValue", box.SessionId, new[] { DmonValueItem(point) }, box.Id);
            OnValueWritten(box, point.Uid, point.Name, value);
            return WriteOutcome.Written;
        }

        public DmonWriteRecord WriteDmon(DmonWriteRecord record)
        {
            record.Result = WriteDmon(FindBox(record.BoxNo), record.DmonId, record.Value);
            return record;
        }

        /// <summary>True when the point was written less than the minimum interval ago; otherwise notes this write.</summary>
        public bool DmonWriteTooSoon(long dmonUid)
        {
            lock (this)
            {
                var now = DateTime.UtcNow;
                if (LastDmonWrites.TryGetValue(dmonUid, out var last) && now - last < MinDmonWriteInterval)
                {
                    return true;
                }
                LastDmonWrites[dmonUid] = now;
                return false;
            }
        }

        public int AddMultiWrite(List<DmonWriteRecord> records)
        {
            lock (this)
            {
                var id = ++_nextRequestId;
                MultiWrites[id] = records;
                return id;
            }
        }
    }

    public static partial class Routes
    {
        static partial void MapWrites(Api api)
        {
            WriteRoutes.Map(api);
        }
    }

    /// <summary>Writes of monitor point values on the boxes' comm server.</summary>
    internal static class WriteRoutes
    {
        private sealed record WriteBody(long DatamonitorUid, string DatamonitorName, string Value, string GroupName);

        private sealed record BitBody(long DmonId, int BitIndex, bool Value);

        private sealed record MultiBody(string BoxNo, Dictionary<long, string> Values);

        private sealed record RequestBody(int RequestId, long GroupId);

        private static IResult Outcome(int code)
        {
            return code == WriteOutcome.Written ? Results.Ok() : Routes.Coded(code.ToString());
        }

        /// <summary>A single V2 write: the box by number, coded 400s, and 429 when the point was just written.</summary>
        private static IResult WriteV2(CloudState state, string boxNo, DmonRecord point, Func<BoxRecord, DmonRecord, IResult> write)
        {
            var box = state.FindBox(boxNo);
            if (box == null || box.ConnectionState != CloudState.Online)
            {
                return Outcome(box == null ? WriteOutcome.BoxNotFound : WriteOutcome.BoxOffLine);
            }
            if (point == null || point.BoxId != box.Id)
            {
                return Outcome(WriteOutcome.DMonItemNotExists);
            }
            return state.DmonWriteTooSoon(point.Uid) ? Results.StatusCode(429) : write(box, point);
        }

        private static List<DmonWriteRecord> Records(IEnumerable<MultiBody> requests)
        {
            return requests.SelectMany(r => r.Values.Select(v => new DmonWriteRecord { BoxNo = r.BoxNo, DmonId = v.Key, Value = v.Value })).ToList();
        }

        public static void Map(Api api)
        {
            var state = api.State;
            state.LoadWrites();

            api.Box.MapPost("dmon/value", (WriteBody body) =>
            {
                var point = state.FindDmon(body.DatamonitorUid);
                if (point == null)
                {
                    return Results.NotFound();
                }
                return state.WriteDmon(state.FindBox(point.BoxId), point.Uid, body.Value) switch
                {
                    WriteOutcome.Written => Results.Ok(),
                    WriteOutcome.BoxOffLine => Results.StatusCode(MonitoringRoutes.Offline),
                    WriteOutcome.DMonItemCannotWrite => Results.StatusCode(403),
                    _ => Results.NotFound()
                };
            });
            api.Box.MapPost("v2/dmon/value", (string boxNo, WriteBody body) =>
            {
                var box = state.FindBox(boxNo);
                var point = body.DatamonitorUid != 0 || box == null
                    ? state.FindDmon(body.DatamonitorUid)
                    : state.FindDmon(box.Id, body.DatamonitorName, body.GroupName);
                return WriteV2(state, boxNo, point, (b, p) => Outcome(state.WriteDmon(b, p.Uid, body.Value)));
            });
            api.Box.MapPost("v2/box/{boxId:long}/dmon/value/bit", (long boxId, BitBody body) =>
                WriteV2(state, state.FindBox(boxId)?.BoxNo, state.FindDmon(body.DmonId), (box, point) =>
                {
                    // Words of 16 bits (Short, UShort, BCD) and of 32 bits (Int, UInt) can be written by bit.
                    var width = point.DataType is 1 or 2 or 3 ? 16 : point.DataType is 4 or 5 ? 32 : 0;
                    if (width == 0 || !long.TryParse(point.Value, out var word))
                    {
                        return Routes.Coded("DmonValueWriteBitValueDataTypeError");
                    }
                    if (body.BitIndex < 0 || body.BitIndex >= width)
                    {
                        return Routes.Coded("DmonValueWriteValueBeyondMaxBitIndex");
                    }
                    var bit = 1L << body.BitIndex;
                    return Outcome(state.WriteDmon(box, point.Uid, (body.Value ? word | bit : word & ~bit).ToString()));
                }));
            api.Box.MapPost("v2/box/multi/write/value", (MultiBody body) =>
            {
                var box = state.FindBox(body.BoxNo);
                if (box == null || box.ConnectionState != CloudState.Online)
                {
                    return Outcome(box == null ? WriteOutcome.BoxNotFound : WriteOutcome.BoxOffLine);
                }
                return Results.Json(new { results = body.Values.ToDictionary(v => v.Key, v => state.WriteDmon(box, v.Key, v.Value)) });
            });

            // Multi-box writes on the comm server: each request keeps its writes for the log.
            api.Box.MapPost("v2/multi/write/value", ([FromBody] List<MultiBody> requests) =>
                Results.Json(new { requestId = state.AddMultiWrite(Records(requests).Select(state.WriteDmon).ToList()) }));
            api.Box.MapPost("v2/multi/write/value/again", (RequestBody body) =>
            {
                List<DmonWriteRecord> earlier;
                lock (state)
                {
                    earlier = state.MultiWrites.GetValueOrDefault(body.RequestId)?.Where(r => r.Result != WriteOutcome.Written).ToList();
                }
                if (earlier == null)
                {
                    return Results.NotFound();
                }
                var again = earlier.Select(r => state.WriteDmon(new DmonWriteRecord { BoxNo = r.BoxNo, DmonId = r.DmonId, Value = r.Value })).ToList();
                return Results.Json(new { requestId = state.AddMultiWrite(again) });
            });
            api.Box.MapGet("v2/multi/{requestId:int}/write/value/log", (int requestId) =>
            {
                lock (state)
                {
                    return state.MultiWrites.TryGetValue(requestId, out var records) ? Results.Json(records) : Results.NotFound();
                }
            });

            // Control groups: a group writes its items' preset values; its last write can be read and an item written again.
            api.Box.MapGet("v2/control/groups", () =>
            {
                lock (state)
                {
                    return Results.Json(state.ControlGroups.Select(g => new { id = g.Id, name = g.Name }).ToList());
                }
            });
            api.Box.MapPost("v2/control/group/write/value", (RequestBody body) =>
            {
                var group = state.ControlGroups.FirstOrDefault(g => g.Id == body.GroupId);
                if (group == null)
                {
                    return Routes.Coded("ControlGroupNotFound");
                }
                var records = group.Items.Select(i => state.WriteDmon(new DmonWriteRecord { Uid = state.NextId(), BoxNo = i.BoxNo, DmonId = i.DmonId, Value = i.Value })).ToList();
                lock (state)
                {
                    state.LastControlWrites[group.Id] = records;
                }
                return Results.Ok();
            });
            api.Box.MapPost("v2/control/group/write/record/last", (RequestBody body) =>
            {
                if (!state.ControlGroups.Any(g => g.Id == body.GroupId))
                {
                    return Routes.Coded("ControlGroupNotFound");
                }
                lock (state)
                {
                    return Results.Json(state.LastControlWrites.GetValueOrDefault(body.GroupId) ?? new List<DmonWriteRecord>());
                }
            });
            api.Box.MapPost("v2/batch/{uid:long}/write/value/again", (long uid) =>
            {
                DmonWriteRecord record;
                lock (state)
                {
                    record = state.LastControlWrites.Values.SelectMany(r => r).FirstOrDefault(r => r.Uid == uid);
                }
                if (record == null)
                {
                    return Routes.Coded("ControlItemNotFound");
                }
                state.WriteDmon(record);
                return Results.Ok();
            });
        }
    }
}
