/*
 * Serves box groups, box registrations, locations, settings and connection-state history from the
 * in-memory CloudState, and every handler here except celllocation takes the lock on state before
 * it reads or changes it. At start it adds seed.json's unregisteredBoxes to state.Boxes, so that
 * registration can find those boxes by number. Register, Unregister and Setting are shared by
 * several routes. Register checks every entry of a batch before it changes any, so a failed batch
 * leaves all boxes as they were. Registering, unregistering and removing a group are pushed on the
 * main hub. Box locations fall back to seed.json until a box reports one, and cell locations are
 * looked up in seed.json only.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;

namespace CloudStandIn
{
    /// <summary>The boxes' settings, device configuration sources and connection-state log.</summary>
    public partial class CloudState
    {
        /// <summary>Settings a user changed, by box id and setting type; a type never set is enabled.</summary>
        public Dictionary<(long BoxId, int Type), bool> BoxSettings { get; } = new Dictionary<(long BoxId, int Type), bool>();
        /// <summary>The device configuration source chosen for a box, by box id.</summary>
        public Dictionary<long, int> ConfigurationSources { get; } = new Dictionary<long, int>();
        /// <summary>Every change of a box's connection state since the stand-in started.</summary>
        public List<(long BoxId, DateTime Time, int State)> StateLog { get; } = new List<(long BoxId, DateTime Time, int State)>();
        /// <summary>The location a box last reported, by box number; until it reports one, seed.json's.</summary>
        public Dictionary<string, JsonNode> Locations { get; } = new Dictionary<string, JsonNode>();
    }

    /// <summary>Box groups and box registrations on the main server, box commands on the comm server.</summary>
    public static partial class Routes
    {
        private record RegisterBody(string BoxNo, string Alias, long? GroupId, long? BoxGroupId, string BoxPassword);
        private record GroupBody(long Uid, string Name, string BoxGroupName);
        private record AliasBody(long Id, string BoxNo, string Alias);
        private record OwnerBody(string BoxNo, string UserName);
        private record SettingBody(int Type, bool Enabled);

        static partial void MapBoxes(Api api)
        {
            var state = api.State;
            lock (state)
            {
                foreach (var box in state.Seed["unregisteredBoxes"].AsArray())
                {
                    state.Boxes.Add(box.Deserialize<BoxRecord>(StandIn.Json));
                }
            }

            object Group(GroupRecord g, HttpRequest request) => new
            {
                id = g.Id,
                name = g.Name,
                boxRegs = state.Boxes.Where(b => b.Registered && b.GroupId == g.Id).Select(b => state.Registration(b, request)).ToList()
            };

            BoxRecord AnyBox(string boxNo) => state.Boxes.FirstOrDefault(b => b.BoxNo == boxNo);
            BoxRecord BySession(HttpRequest request) => state.Boxes.FirstOrDefault(b => b.Registered && b.ConnectionState == CloudState.Online
                && b.SessionId.ToString() == request.Headers["X-FBox-Session"]);
            JsonNode SeedBox(string boxNo) => state.Seed["groups"].AsArray().SelectMany(g => g["boxes"].AsArray())
                .FirstOrDefault(b => (string)b["boxNo"] == boxNo);

            // One registration answers 304 for a box already registered and 403 for a wrong
            // password; a batch answers 406 for either.
            IResult Register(IEnumerable<RegisterBody> regs, bool batch)
            {
                var boxes = regs.Select(r => (Reg: r, Box: AnyBox(r.BoxNo), Group: state.Groups.FirstOrDefault(g => g.Id == (r.GroupId ?? r.BoxGroupId)))).ToList();
                if (boxes.Any(b => b.Box == null || b.Group == null))
                {
                    return Results.NotFound();
                }
                if (boxes.Any(b => b.Box.Registered))
                {
                    return Results.StatusCode(batch ? 406 : 304);
                }
                if (boxes.Any(b => b.Box.Password != b.Reg.BoxPassword))
                {
                    return Results.StatusCode(batch ? 406 : 403);
                }
                if (boxes.Any(b => state.Boxes.Any(o => o.Registered && o.Alias == b.Reg.Alias)))
                {
                    return Results.Conflict();
                }
                foreach (var (reg, box, group) in boxes)
                {
                    box.RegId = state.NextId();
                    box.Alias = reg.Alias;
                    box.GroupId = group.Id;
                    box.Registered = true;
                    state.MainHub.Push("boxregistered", box.RegId, box.Id);
                }
                return Results.Json(boxes.Last().Box.RegId);
            }

            IResult Unregister(BoxRecord box)
            {
                if (box == null)
                {
                    return Results.NotFound();
                }
                box.Registered = false;
                state.MainHub.Push("boxUnregistered", box.RegId, box.Id);
                return Results.Ok();
            }

            IResult Setting(string boxNo, Func<BoxRecord, IResult> change)
            {
                var box = state.FindBox(boxNo);
                return box == null ? Coded("BoxNotFound") : box.ConnectionState != CloudState.Online ? Coded("BoxOffLine") : change(box);
            }

            api.Main.MapGet("boxgroup", (HttpRequest request) =>
            {
                lock (state)
                {
                    return Results.Json(state.Groups.Select(g => Group(g, request)).ToList());
                }
            });

            api.Main.MapGet("boxgroup/{uid:long}", (long uid, HttpRequest request) =>
            {
                lock (state)
                {
                    var group = state.Groups.FirstOrDefault(g => g.Id == uid);
                    return group == null ? Results.NotFound() : Results.Json(Group(group, request));
                }
            });

            api.Main.MapPut("boxgroup", (GroupBody body) =>
            {
                lock (state)
                {
                    if (state.Groups.Any(g => g.Name == body.BoxGroupName))
                    {
                        return Results.Conflict();
                    }
                    var group = new GroupRecord { Id = state.NextId(), Name = body.BoxGroupName };
                    state.Groups.Add(group);
                    return Results.Json(group.Id);
                }
            });

            api.Main.MapPost("boxgroup", (GroupBody body) =>
            {
                lock (state)
                {
                    var group = state.Groups.FirstOrDefault(g => g.Id == body.Uid);
                    if (group == null)
                    {
                        return Results.NotFound();
                    }
                    if (state.Groups.Any(g => g.Id != body.Uid && g.Name == body.Name))
                    {
                        return Results.Conflict();
                    }
                    group.Name = body.Name;
                    return Results.Ok();
                }
            });

            api.Main.MapDelete("boxgroup/{uid:long}", (long uid) =>
            {
                lock (state)
                {
                    var group = state.Groups.FirstOrDefault(g => g.Id == uid);
                    if (group == null)
                    {
                        return Results.NotFound();
                    }
                    if (state.Groups.Count == 1)
                    {
                        return Results.StatusCode(406);
                    }
                    if (state.Boxes.Any(b => b.Registered && b.GroupId == uid))
                    {
                        return Coded("BoxGroupHasBoxs");
                    }
                    state.Groups.Remove(group);
                    state.MainHub.Push("boxGroupRemoved", uid);
                    return Results.Ok();
                }
            });

            api.Main.MapGet("box/reg/boxno/{boxNo}", (string boxNo, HttpRequest request) =>
            {
                lock (state)
                {
                    var box = state.FindBox(boxNo);
                    return box == null ? Results.NotFound() : Results.Json(state.Registration(box, request));
                }
            });

            api.Main.MapGet("box/reg", (HttpRequest request) =>
            {
                lock (state)
                {
                    return Results.Json(state.Boxes.Where(b => b.Registered).Select(b => state.Registration(b, request)).ToList());
                }
            });

            api.Main.MapPost("box/reg", (RegisterBody body) =>
            {
                lock (state)
                {
                    return Register(new[] { body }, false);
                }
            });

            api.Main.MapPut("box/batch/register", (List<RegisterBody> body) =>
            {
                lock (state)
                {
                    return Register(body, true);
                }
            });

            api.Main.MapMethods("box/reg", new[] { "PATCH" }, (AliasBody body) =>
            {
                lock (state)
                {
                    var box = state.Boxes.FirstOrDefault(b => b.Registered && b.RegId == body.Id);
                    if (box == null)
                    {
                        return Results.NotFound();
                    }
                    box.Alias = body.Alias;
                    return Results.Ok();
                }
            });

            api.Main.MapPost("v2/box/info", (AliasBody body) =>
            {
                lock (state)
                {
                    var box = state.FindBox(body.BoxNo);
                    if (box == null)
                    {
                        return Results.NotFound();
                    }
                    box.Alias = body.Alias;
                    return Results.Ok();
                }
            });

            api.Main.MapDelete("box/reg/{regId:long}", (long regId) =>
            {
                lock (state)
                {
                    return Unregister(state.Boxes.FirstOrDefault(b => b.Registered && b.RegId == regId));
                }
            });

            api.Main.MapPost("boxreg/{regId:long}/del", (long regId) =>
            {
                lock (state)
                {
                    return Unregister(state.Boxes.FirstOrDefault(b => b.Registered && b.RegId == regId));
                }
            });

            api.Main.MapPost("box/{regId:long}/group/{groupId:long}", (long regId, long groupId) =>
            {
                lock (state)
                {
                    var box = state.Boxes.FirstOrDefault(b => b.Registered && b.RegId == regId);
                    if (box == null)
                    {
                        return Results.NotFound();
                    }
                    if (state.Groups.All(g => g.Id != groupId))
                    {
                        return Coded("BoxGroupNotExists");
                    }
                    box.GroupId = groupId;
                    return Results.Ok();
                }
            });

            api.Main.MapPost("box/check/belongs", ([FromBody] string boxNo) =>
            {
                lock (state)
                {
                    var box = AnyBox(boxNo);
                    return box == null ? Results.StatusCode(406) : Results.Json(box.Registered);
                }
            });

            api.Main.MapGet("boxtype", (string boxNo) =>
            {
                lock (state)
                {
                    var box = AnyBox(boxNo);
                    return box == null ? Results.StatusCode(406) : Results.Json(box.BoxType);
                }
            });

            api.Main.MapPost("box/locations", ([FromBody] List<string> boxNos) =>
            {
                lock (state)
                {
                    return Results.Json(boxNos.Where(n => state.FindBox(n) != null).Select(n => (BoxNo: n, Location: state.Locations.GetValueOrDefault(n) ?? SeedBox(n)?["location"]))
                        .Where(b => b.Location != null).Select(b => new
                        {
                            boxNo = b.BoxNo,
                            latitude = (double)b.Location["latitude"],
                            longitude = (double)b.Location["longitude"],
                            address = (string)b.Location["address"]
                        }).ToList());
                }
            });

            api.Main.MapGet("celllocation", (int mcc, int mnc, int lac, int ci) =>
            {
                var cell = state.Seed["groups"].AsArray().SelectMany(g => g["boxes"].AsArray()).Select(b => b["location"])
                    .FirstOrDefault(l => l != null && (int)l["mcc"] == mcc && (int)l["mnc"] == mnc && (int)l["lac"] == lac && (int)l["ci"] == ci);
                return cell == null ? Results.NotFound() : Results.Json(new
                {
                    latitude = (double)cell["latitude"],
                    longitude = (double)cell["longitude"],
                    address = (string)cell["address"]
                });
            });

            api.Main.MapPost("box/{boxId:long}/primarsource", (long boxId, [FromBody] int source) =>
            {
                lock (state)
                {
                    if (state.FindBox(boxId) == null)
                    {
                        return Results.NotFound();
                    }
                    state.ConfigurationSources[boxId] = source;
                    return Results.Ok();
                }
            });

            api.Box.MapPost("v2/change/box/owner", (OwnerBody body, HttpRequest request) =>
            {
                lock (state)
                {
                    var box = state.FindBox(body.BoxNo);
                    if (box == null)
                    {
                        return Coded("BoxNotFound");
                    }
                    return "user:" + body.UserName == state.Subject(request) ? Coded("BoxHasAddedBySelf") : Unregister(box);
                }
            });

            api.Box.MapPost("box/{boxId:long}/reboot", (long boxId) =>
            {
                lock (state)
                {
                    var box = state.FindBox(boxId);
                    if (box == null || box.ConnectionState != CloudState.Online)
                    {
                        return Results.StatusCode(425);
                    }
                    var now = DateTime.UtcNow;
                    // The reboot is only recorded: it logs an entry with state 2 and an online
                    // entry with the same timestamp. The box's ConnectionState and SessionId stay
                    // as they were, and nothing is sent to the box.
                    state.StateLog.Add((box.Id, now, 2));
                    state.StateLog.Add((box.Id, now, CloudState.Online));
                    return Results.Ok();
                }
            });

            api.Box.MapPost("v2/get/box/boxSettings", (string boxNo, [FromBody] List<int> types) =>
            {
                lock (state)
                {
                    return Setting(boxNo, box => Results.Json(types.Select(t => new
                    {
                        type = t,
                        value = (!state.BoxSettings.TryGetValue((box.Id, t), out var enabled) || enabled) ? "true" : "false"
                    }).ToList()));
                }
            });

            api.Box.MapPost("v2/box/boxSettings", (string boxNo, List<SettingBody> settings) =>
            {
                lock (state)
                {
                    return Setting(boxNo, box =>
                    {
                        foreach (var setting in settings)
                        {
                            state.BoxSettings[(box.Id, setting.Type)] = setting.Enabled;
                        }
                        return Results.Ok();
                    });
                }
            });

            api.Box.MapPost("boxstate/sync", (HttpRequest request) =>
            {
                lock (state)
                {
                    var box = BySession(request);
                    if (box == null)
                    {
                        return Results.StatusCode(425);
                    }
                    state.BoxHub.Push("boxConnectionStateChanged", box.SessionId, box.Id, box.ConnectionState, box.ConnectionState);
                    return Results.Ok();
                }
            });

            api.Box.MapGet("box/device", (HttpRequest request) =>
            {
                lock (state)
                {
                    var box = BySession(request);
                    if (box == null)
                    {
                        return Results.StatusCode(425);
                    }
                    var running = state.DevicesOf(box).Running;
                    return running == null ? Results.Json(SeedBox(box.BoxNo)?["devices"] ?? new JsonArray())
                        : Results.Json(running.Select(p => new { deviceName = p.Name, serverId = 0, portNo = p.PortNo, deviceId = p.DeviceId, ip = "", port = 0 }));
                }
            });

            api.History.MapGet("bslog", (long begin, long end, string boxNo, int limit) =>
            {
                lock (state)
                {
                    var box = state.FindBox(boxNo);
                    if (box == null)
                    {
                        return Results.NotFound();
                    }
                    var from = DateTime.UnixEpoch.AddMilliseconds(begin);
                    var to = DateTime.UnixEpoch.AddMilliseconds(end);
                    return Results.Json(state.StateLog.Where(l => l.BoxId == box.Id && l.Time >= from && l.Time <= to).Take(limit)
                        .Select(l => new { state = l.State, timestamp = l.Time }).ToList());
                }
            });
        }
    }
}
