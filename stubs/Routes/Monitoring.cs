using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc;

namespace CloudStandIn
{
    public class DmonGroupRecord
    {
        public long Uid { get; set; }
        public long BoxId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A monitor point of a box: its definition, its current value and whether it runs.</summary>
    public class DmonRecord
    {
        /// <summary>The privilege of a point that can only be read.</summary>
        public const int ReadOnly = 1;

        public long Uid { get; set; }
        public long BoxId { get; set; }
        public long GroupUid { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public int DataType { get; set; }
        public int Privilege { get; set; }
        public int IntDigits { get; set; }
        public int FracDigits { get; set; }
        public int UpdateInterval { get; set; }
        public bool PadLeft { get; set; }
        public bool PadRight { get; set; }
        public string Unit { get; set; }
        public int MainAddr { get; set; }
        public long RegId { get; set; }
        public int RegWidth { get; set; }
        public int SubAddr { get; set; }
        public int SubIndex { get; set; }
        public long ServerId { get; set; }
        public int PortNo { get; set; }
        public int StationNo { get; set; }
        public long DeviceId { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public string TagName { get; set; }
        public string Value { get; set; }
        public bool Running { get; set; }
    }

    /// <summary>The monitor groups and points of the boxes, their refresh times and cell positions.</summary>
    public partial class CloudState
    {
        public List<DmonGroupRecord> DmonGroups { get; } = new List<DmonGroupRecord>();
        public List<DmonRecord> Dmons { get; } = new List<DmonRecord>();
        public Dictionary<long, int> RefreshTimes { get; } = new Dictionary<long, int>();
        public Dictionary<long, JsonNode> Cells { get; } = new Dictionary<long, JsonNode>();

        public void LoadDataMonitor()
        {
            foreach (var box in Seed["dataMonitor"]?["boxes"]?.AsArray() ?? new JsonArray())
            {
                var boxId = (long)box["boxId"];
                RefreshTimes[boxId] = (int)box["refreshTime"];
                if (box["cell"] != null)
                {
                    Cells[boxId] = box["cell"];
                }
                foreach (var group in box["groups"].AsArray())
                {
                    var uid = (long)group["uid"];
                    DmonGroups.Add(new DmonGroupRecord { Uid = uid, BoxId = boxId, Name = (string)group["name"] });
                    foreach (var point in group["points"].AsArray())
                    {
                        var record = point.Deserialize<DmonRecord>(StandIn.Json);
                        record.BoxId = boxId;
                        record.GroupUid = uid;
                        Dmons.Add(record);
                    }
                }
            }
        }

        public DmonRecord FindDmon(long uid)
        {
            lock (this)
            {
                return Dmons.FirstOrDefault(d => d.Uid == uid);
            }
        }

        public DmonRecord FindDmon(long boxId, string name, string groupName = null)
        {
            lock (this)
            {
                return Dmons.FirstOrDefault(d => d.BoxId == boxId && d.Name == name
                    && (groupName == null || DmonGroups.Any(g => g.Uid == d.GroupUid && g.Name == groupName)));
            }
        }

        public string DmonGroupName(DmonRecord point)
        {
            lock (this)
            {
                return DmonGroups.FirstOrDefault(g => g.Uid == point.GroupUid)?.Name;
            }
        }

        /// <summary>An item of a dMonUpdateValue push: the point's value now.</summary>
        public object DmonValueItem(DmonRecord p)
        {
            return new { id = p.Uid, value = p.Value, name = p.Name, gname = DmonGroupName(p), status = 0, t = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        }

        /// <summary>Starts or stops the points; answers the uids of the points that were changed.</summary>
        public List<long> RunDmons(IEnumerable<DmonRecord> points, bool running)
        {
            lock (this)
            {
                var changed = points.Where(p => p != null && p.Running != running).Distinct().ToList();
                changed.ForEach(p => p.Running = running);
                return changed.Select(p => p.Uid).ToList();
            }
        }

        /// <summary>Starts the points and stops every other point of their boxes.</summary>
        public List<long> RunDmonsOnly(IEnumerable<DmonRecord> points)
        {
            lock (this)
            {
                var list = points.Where(p => p != null).ToList();
                RunDmons(Dmons.Where(d => list.Any(p => p.BoxId == d.BoxId) && !list.Contains(d)), false);
                return RunDmons(list, true);
            }
        }

        public void RemoveDmons(BoxRecord box, List<DmonRecord> points)
        {
            lock (this)
            {
                Dmons.RemoveAll(points.Contains);
            }
            if (points.Count > 0)
            {
                BoxHub.Push("dMonDefsRemoved", points.Select(p => p.Uid).ToArray(), box.Id);
            }
        }
    }

    public static partial class Routes
    {
        static partial void MapMonitoring(Api api)
        {
            MonitoringRoutes.Map(api);
        }
    }

    /// <summary>Data monitoring on the boxes' comm server, and the main server's box look-ups.</summary>
    internal static class MonitoringRoutes
    {
        public const int Offline = 425;

        private sealed record GroupBody(long BoxUid, long Uid, string Name);

        private sealed record DmonBody(long BoxUid, long DMonUid, long ServiceId, int PortNo, int StationNo, long DeviceId,
            long RegId, string MainAddress, int SubAddress, int SubIndex, int RegWidth, int DataType, int UpdateInterval,
            int PrivilegeType, long DMonGroupUid, string Name, string Desc, int IntDigits, int FracDigits, string Unit);

        private sealed record DmonItemBody(long Id, string Name, string TagName, long GroupId);

        /// <summary>A (name, group) tuple as the client's formatter writes it: by its fields.</summary>
        private sealed record NameInGroup([property: JsonPropertyName("m_Item1")] string Item1, [property: JsonPropertyName("m_Item2")] string Item2);

        private sealed record ValueQuery(List<string> Names, List<long> Ids, List<string> Groups);

        private static object Def(DmonRecord p)
        {
            return new
            {
                uid = p.Uid,
                name = p.Name,
                desc = p.Desc,
                dataType = p.DataType,
                fracDigits = p.FracDigits,
                intDigits = p.IntDigits,
                privilege = p.Privilege,
                updateInterval = p.UpdateInterval,
                padLeft = p.PadLeft,
                padRight = p.PadRight,
                unit = p.Unit,
                dMonGroupUid = p.GroupUid,
                src = new
                {
                    mainAddr = p.MainAddr,
                    regId = p.RegId,
                    regWidth = p.RegWidth,
                    subAddr = p.SubAddr,
                    subIndex = p.SubIndex,
                    serverId = p.ServerId,
                    portNo = p.PortNo,
                    stationNo = p.StationNo,
                    deviceId = p.DeviceId,
                    ip = p.Ip,
                    port = p.Port
                }
            };
        }

        private static object Group(CloudState state, DmonGroupRecord g)
        {
            lock (state)
            {
                return new { uid = g.Uid, name = g.Name, dMonEntries = state.Dmons.Where(d => d.GroupUid == g.Uid).Select(d => Def(d)).ToList() };
            }
        }

        private static object ItemV2(CloudState state, DmonRecord p)
        {
            return new
            {
                id = p.Uid,
                name = p.Name,
                tagName = p.TagName,
                deviceTagMapper = p.TagName == null ? null : new { name = p.TagName },
                groupId = p.GroupUid,
                groupName = state.DmonGroupName(p)
            };
        }

        private static void Apply(DmonRecord p, DmonBody b)
        {
            p.Name = b.Name;
            p.Desc = b.Desc;
            p.DataType = b.DataType;
            p.Privilege = b.PrivilegeType;
            p.IntDigits = b.IntDigits;
            p.FracDigits = b.FracDigits;
            p.UpdateInterval = b.UpdateInterval;
            p.Unit = b.Unit;
            p.MainAddr = int.TryParse(b.MainAddress, out var mainAddr) ? mainAddr : 0;
            p.RegId = b.RegId;
            p.RegWidth = b.RegWidth;
            p.SubAddr = b.SubAddress;
            p.SubIndex = b.SubIndex;
            p.ServerId = b.ServiceId;
            p.PortNo = b.PortNo;
            p.StationNo = b.StationNo;
            p.DeviceId = b.DeviceId;
        }

        private static bool IsOnline(BoxRecord box)
        {
            return box != null && box.ConnectionState == CloudState.Online;
        }

        /// <summary>Runs an action on the points of a box given by number: 404 when unknown, a coded 400 when offline.</summary>
        private static IResult OnBox(CloudState state, string boxNo, Func<BoxRecord, IResult> action)
        {
            var box = state.FindBox(boxNo);
            if (box == null)
            {
                return Results.NotFound();
            }
            return IsOnline(box) ? action(box) : Routes.Coded("BoxOffLine");
        }

        /// <summary>Runs a start or stop over points that may lie on several boxes: 425 when one is offline.</summary>
        private static IResult OnPoints(CloudState state, List<DmonRecord> points, Func<List<DmonRecord>, List<long>> action)
        {
            points = points.Where(p => p != null).ToList();
            if (points.Any(p => !IsOnline(state.FindBox(p.BoxId))))
            {
                return Results.StatusCode(Offline);
            }
            return Results.Json(action(points));
        }

        private static List<DmonRecord> PointsOfGroups(CloudState state, IEnumerable<long> groupUids)
        {
            lock (state)
            {
                return state.Dmons.Where(d => groupUids.Contains(d.GroupUid)).ToList();
            }
        }

        private static List<DmonRecord> PointsByName(CloudState state, BoxRecord box, IEnumerable<string> names)
        {
            return names.Select(n => state.FindDmon(box.Id, n)).ToList();
        }

        private static List<DmonRecord> PointsByGroupedName(CloudState state, BoxRecord box, IEnumerable<NameInGroup> names)
        {
            return names.Select(n => state.FindDmon(box.Id, n.Item1, n.Item2)).ToList();
        }

        public static void Map(Api api)
        {
            var state = api.State;
            state.LoadDataMonitor();

            // Main server: the box behind a box id, and the comm server's URL as plain text.
            api.Main.MapGet("box/{boxId:long}", (long boxId) =>
            {
                var box = state.FindBox(boxId);
                return box == null ? Results.StatusCode(403) : Results.Json(new { id = box.Id, boxNo = box.BoxNo, connectionState = box.ConnectionState });
            });
            api.Main.MapGet("boxserver/url", (HttpRequest request) => Results.Text($"{request.Scheme}://{request.Host}/cs/api/", "text/plain"));

            // Monitor groups.
            api.Box.MapGet("dmon/def/grouped/box/{boxUid:long}", (long boxUid) =>
            {
                var box = state.FindBox(boxUid);
                if (box == null)
                {
                    return Results.NotFound();
                }
                if (!IsOnline(box))
                {
                    return Results.StatusCode(Offline);
                }
                lock (state)
                {
                    return Results.Json(state.DmonGroups.Where(g => g.BoxId == box.Id).Select(g => Group(state, g)).ToList());
                }
            });
            api.Box.MapGet("dmon/def/group/{uid:long}", (long uid) =>
            {
                DmonGroupRecord group;
                lock (state)
                {
                    group = state.DmonGroups.FirstOrDefault(g => g.Uid == uid);
                }
                if (group == null)
                {
                    return Results.NotFound();
                }
                return IsOnline(state.FindBox(group.BoxId)) ? Results.Json(Group(state, group)) : Results.StatusCode(Offline);
            });
            api.Box.MapPut("dmon/def/group", (GroupBody body) =>
            {
                var box = state.FindBox(body.BoxUid);
                if (box == null)
                {
                    return Results.NotFound();
                }
                lock (state)
                {
                    if (state.DmonGroups.Any(g => g.BoxId == box.Id && g.Name == body.Name))
                    {
                        return Results.Conflict();
                    }
                    var group = new DmonGroupRecord { Uid = state.NextId(), BoxId = box.Id, Name = body.Name };
                    state.DmonGroups.Add(group);
                    return Results.Json(group.Uid);
                }
            });
            api.Box.MapPost("dmon/def/group", (GroupBody body) =>
            {
                lock (state)
                {
                    var group = state.DmonGroups.FirstOrDefault(g => g.Uid == body.Uid && g.BoxId == body.BoxUid);
                    if (group == null)
                    {
                        return Results.NotFound();
                    }
                    if (state.DmonGroups.Any(g => g.BoxId == group.BoxId && g.Uid != group.Uid && g.Name == body.Name))
                    {
                        return Results.Conflict();
                    }
                    group.Name = body.Name;
                    return Results.Ok();
                }
            });
            api.Box.MapDelete("dmon/def/group/{uid:long}", (long uid) =>
            {
                List<DmonRecord> points;
                DmonGroupRecord group;
                lock (state)
                {
                    group = state.DmonGroups.FirstOrDefault(g => g.Uid == uid);
                    if (group == null)
                    {
                        return Results.StatusCode(304);
                    }
                    if (state.DmonGroups.Count(g => g.BoxId == group.BoxId) == 1)
                    {
                        return Results.StatusCode(406);
                    }
                    state.DmonGroups.Remove(group);
                    points = state.Dmons.Where(d => d.GroupUid == uid).ToList();
                }
                state.RemoveDmons(state.FindBox(group.BoxId), points);
                return Results.Ok();
            });

            // Monitor points, first API.
            api.Box.MapGet("dmon/def/{uid:long}", (long uid) =>
            {
                var point = state.FindDmon(uid);
                if (point == null)
                {
                    return Results.NotFound();
                }
                return IsOnline(state.FindBox(point.BoxId)) ? Results.Json(Def(point)) : Results.StatusCode(Offline);
            });
            api.Box.MapPut("dmon/def", (DmonBody body) =>
            {
                var box = state.FindBox(body.BoxUid);
                if (box == null)
                {
                    return Results.NotFound();
                }
                if (!IsOnline(box))
                {
                    return Results.StatusCode(Offline);
                }
                DmonRecord point;
                lock (state)
                {
                    if (!state.DmonGroups.Any(g => g.Uid == body.DMonGroupUid && g.BoxId == box.Id))
                    {
                        return Results.StatusCode(452);
                    }
                    if (state.Dmons.Any(d => d.BoxId == box.Id && d.Name == body.Name))
                    {
                        return Results.Conflict();
                    }
                    point = new DmonRecord { Uid = state.NextId(), BoxId = box.Id, GroupUid = body.DMonGroupUid };
                    Apply(point, body);
                    state.Dmons.Add(point);
                }
                state.BoxHub.Push("dMonDefAdded", point.Uid, box.Id);
                return Results.Json(point.Uid);
            });
            api.Box.MapPost("dmon/def", (DmonBody body) =>
            {
                var point = state.FindDmon(body.DMonUid);
                if (point == null)
                {
                    return Results.NotFound();
                }
                if (point.BoxId != body.BoxUid)
                {
                    return Results.StatusCode(406);
                }
                if (!IsOnline(state.FindBox(point.BoxId)))
                {
                    return Results.StatusCode(Offline);
                }
                lock (state)
                {
                    if (!state.DmonGroups.Any(g => g.Uid == body.DMonGroupUid && g.BoxId == point.BoxId))
                    {
                        return Results.StatusCode(452);
                    }
                    point.GroupUid = body.DMonGroupUid;
                    Apply(point, body);
                }
                return Results.Ok();
            });
            api.Box.MapDelete("dmon/def/{uid:long}", (long uid) =>
            {
                var point = state.FindDmon(uid);
                if (point == null)
                {
                    return Results.NotFound();
                }
                var box = state.FindBox(point.BoxId);
                if (!IsOnline(box))
                {
                    return Results.StatusCode(Offline);
                }
                state.RemoveDmons(box, new List<DmonRecord> { point });
                return Results.Ok();
            });

            // Monitor points, V2 API: the box is named by number; failures are coded 400s.
            api.Box.MapPut("v2/box/dmon", (string boxNo, [FromBody] List<DmonItemBody> items) => OnBox(state, boxNo, box =>
            {
                var added = new List<DmonRecord>();
                lock (state)
                {
                    foreach (var item in items)
                    {
                        if (!state.DmonGroups.Any(g => g.Uid == item.GroupId && g.BoxId == box.Id))
                        {
                            return Routes.Coded("DMonGroupNotExists");
                        }
                        if (state.Dmons.Concat(added).Any(d => d.BoxId == box.Id && d.Name == item.Name))
                        {
                            return Routes.Coded("DMonNameHasUsedOnBox");
                        }
                        added.Add(new DmonRecord { Uid = state.NextId(), BoxId = box.Id, GroupUid = item.GroupId, Name = item.Name, TagName = item.TagName });
                    }
                    state.Dmons.AddRange(added);
                }
                added.ForEach(p => state.BoxHub.Push("dMonDefAdded", p.Uid, box.Id));
                return Results.Json(added.Select(p => p.Uid).ToList());
            }));
            api.Box.MapPost("v2/box/dmon", (string boxNo, [FromBody] List<DmonItemBody> items) => OnBox(state, boxNo, box =>
            {
                lock (state)
                {
                    foreach (var item in items)
                    {
                        var point = state.Dmons.FirstOrDefault(d => d.Uid == item.Id && d.BoxId == box.Id);
                        if (point == null)
                        {
                            return Routes.Coded("DMonItemNotExists");
                        }
                        if (state.Dmons.Any(d => d.BoxId == box.Id && d != point && d.Name == item.Name))
                        {
                            return Routes.Coded("DMonNameHasUsedOnBox");
                        }
                        if (item.GroupId != 0 && !state.DmonGroups.Any(g => g.Uid == item.GroupId && g.BoxId == box.Id))
                        {
                            return Routes.Coded("DMonGroupNotExists");
                        }
                        point.Name = item.Name;
                        point.TagName = item.TagName;
                        point.GroupUid = item.GroupId == 0 ? point.GroupUid : item.GroupId;
                    }
                }
                return Results.Ok();
            }));
            api.Box.MapPost("v2/box/dmon/del", (string boxNo, [FromBody] List<long> ids) => OnBox(state, boxNo, box =>
            {
                var points = ids.Select(state.FindDmon).ToList();
                if (points.Any(p => p == null || p.BoxId != box.Id))
                {
                    return Routes.Coded("DMonItemNotExists");
                }
                state.RemoveDmons(box, points);
                return Results.Ok();
            }));
            api.Box.MapGet("v2/box/dmon/grouped", (string boxNo) => OnBox(state, boxNo, box =>
            {
                lock (state)
                {
                    return Results.Json(state.DmonGroups.Where(g => g.BoxId == box.Id).Select(g => new
                    {
                        id = g.Uid,
                        name = g.Name,
                        items = state.Dmons.Where(d => d.GroupUid == g.Uid).Select(d => ItemV2(state, d)).ToList()
                    }).ToList());
                }
            }));
            api.Box.MapPost("v2/box/dmon/get", (string boxNo, [FromBody] List<long> ids) => OnBox(state, boxNo, box =>
            {
                var points = ids.Select(state.FindDmon).ToList();
                if (points.Any(p => p == null || p.BoxId != box.Id))
                {
                    return Routes.Coded("DMonItemNotExists");
                }
                return Results.Json(points.Select(p => ItemV2(state, p)).ToList());
            }));
            api.Box.MapGet("v2/dmon/{uid:long}/source", (long uid, string boxNo) => OnBox(state, boxNo, box =>
            {
                var point = state.FindDmon(uid);
                return point == null || point.BoxId != box.Id ? Routes.Coded("DMonItemNotExists") : Results.Json(point.DeviceId);
            }));

            // Current values, by ids or by names (with their groups when given).
            api.Box.MapPost("v2/dmon/value/get", (string boxNo, ValueQuery query) => OnBox(state, boxNo, box =>
            {
                var points = (query.Ids ?? new List<long>()).Select(state.FindDmon)
                    .Concat((query.Names ?? new List<string>()).Select((n, i) => state.FindDmon(box.Id, n, query.Groups?[i])))
                    .ToList();
                if (points.Any(p => p == null || p.BoxId != box.Id))
                {
                    return Routes.Coded("DMonItemNotExists");
                }
                return Results.Json(points.Select(p => new { id = p.Uid, name = p.Name, value = p.Value, boxId = p.BoxId }).ToList());
            }));

            // Start and stop: the state records which points run; the answers list the uids changed.
            api.Box.MapPost("dmon/group/{uid:long}/start", (long uid) => OnPoints(state, PointsOfGroups(state, new[] { uid }), p => state.RunDmons(p, true)));
            api.Box.MapPost("dmon/group/{uid:long}/stop", (long uid) => OnPoints(state, PointsOfGroups(state, new[] { uid }), p => state.RunDmons(p, false)));
            api.Box.MapPost("dmon/group/start", ([FromBody] List<long> uids) => OnPoints(state, PointsOfGroups(state, uids), p => state.RunDmons(p, true)));
            api.Box.MapPost("dmon/group/stop", ([FromBody] List<long> uids) => OnPoints(state, PointsOfGroups(state, uids), p => state.RunDmons(p, false)));
            api.Box.MapPost("dmon/group/start/only", ([FromBody] List<long> uids) => OnPoints(state, PointsOfGroups(state, uids), state.RunDmonsOnly));
            api.Box.MapPost("box/{boxUid:long}/dmon/start", (long boxUid) => OnBoxPoints(state, boxUid, true));
            api.Box.MapPost("box/{boxUid:long}/dmon/stop", (long boxUid) => OnBoxPoints(state, boxUid, false));
            api.Box.MapPost("dmon/{uid:long}/start", (long uid) => OnPoint(state, uid, true));
            api.Box.MapPost("dmon/{uid:long}/stop", (long uid) => OnPoint(state, uid, false));
            api.Box.MapPost("dmon/start", ([FromBody] List<long> uids) => OnPoints(state, uids.Select(state.FindDmon).ToList(), p => state.RunDmons(p, true)));
            api.Box.MapPost("dmon/stop", ([FromBody] List<long> uids) => OnPoints(state, uids.Select(state.FindDmon).ToList(), p => state.RunDmons(p, false)));
            api.Box.MapPost("dmon/start/only", ([FromBody] List<long> uids) => OnPoints(state, uids.Select(state.FindDmon).ToList(), state.RunDmonsOnly));
            api.Box.MapPost("dmon/start/only/byname", (string boxNo, [FromBody] List<string> names) =>
                OnBox(state, boxNo, box => Results.Json(state.RunDmonsOnly(PointsByName(state, box, names)))));
            api.Box.MapPost("box/dmon/start/byname", (string boxNo, [FromBody] List<string> names) =>
                OnBox(state, boxNo, box => Results.Json(state.RunDmons(PointsByName(state, box, names), true))));
            api.Box.MapPost("dmon/stop/byname", (string boxNo, [FromBody] List<string> names) =>
                OnBox(state, boxNo, box => Results.Json(state.RunDmons(PointsByName(state, box, names), false))));
            api.Box.MapPost("dmon/start/only/bygroupedname", (string boxNo, [FromBody] List<NameInGroup> names) =>
                OnBox(state, boxNo, box => Results.Json(state.RunDmonsOnly(PointsByGroupedName(state, box, names)))));
            api.Box.MapPost("dmon/start/bygroupedname", (string boxNo, [FromBody] List<NameInGroup> names) =>
                OnBox(state, boxNo, box => Results.Json(state.RunDmons(PointsByGroupedName(state, box, names), true))));
            api.Box.MapPost("dmon/stop/bygroupedname", (string boxNo, [FromBody] List<NameInGroup> names) =>
                OnBox(state, boxNo, box => Results.Json(state.RunDmons(PointsByGroupedName(state, box, names), false))));

            // A forced sync sends the running points' current values again.
            api.Box.MapPost("box/{boxUid:long}/syncitem", (long boxUid) =>
            {
                var box = state.FindBox(boxUid);
                if (box == null)
                {
                    return Results.NotFound();
                }
                if (!IsOnline(box))
                {
                    return Results.StatusCode(Offline);
                }
                List<DmonRecord> running;
                lock (state)
                {
                    running = state.Dmons.Where(d => d.BoxId == box.Id && d.Running).ToList();
                }
                if (running.Count > 0)
                {
                    state.BoxHub.Push("dMonUpdateValue", box.SessionId, running.Select(state.DmonValueItem).ToArray(), box.Id);
                }
                return Results.Ok();
            });

            // Box refresh settings and cell position.
            api.Box.MapGet("get/box/{boxUid:long}/refreshtime", (long boxUid) =>
            {
                lock (state)
                {
                    return state.RefreshTimes.TryGetValue(boxUid, out var time) ? Results.Json(time) : Results.StatusCode(410);
                }
            });
            api.Box.MapPost("box/{boxUid:long}/refreshTime/{time:int}", (long boxUid, int time) =>
            {
                lock (state)
                {
                    if (!state.RefreshTimes.ContainsKey(boxUid))
                    {
                        return Results.StatusCode(410);
                    }
                    state.RefreshTimes[boxUid] = time;
                    return Results.Ok();
                }
            });
            api.Box.MapPost("get/box/{boxUid:long}/cellinfo", (long boxUid) =>
            {
                lock (state)
                {
                    return state.Cells.TryGetValue(boxUid, out var cell) ? Results.Json(cell) : Results.StatusCode(411);
                }
            });
        }

        private static IResult OnBoxPoints(CloudState state, long boxUid, bool running)
        {
            var box = state.FindBox(boxUid);
            if (box == null)
            {
                return Results.NotFound();
            }
            if (!IsOnline(box))
            {
                return Results.StatusCode(Offline);
            }
            lock (state)
            {
                return OnPoints(state, state.Dmons.Where(d => d.BoxId == box.Id).ToList(), p => state.RunDmons(p, running));
            }
        }

        private static IResult OnPoint(CloudState state, long uid, bool running)
        {
            var point = state.FindDmon(uid);
            return point == null ? Results.NotFound() : OnPoints(state, new List<DmonRecord> { point }, p => state.RunDmons(p, running));
        }
    }
}
