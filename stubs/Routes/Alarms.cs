/*
 * Keeps alarm definitions, events, box alarm groups and contacts in lists that are filled from the
 * seed's alarms section on first access, and serves the alarm routes from them. Triggering or
 * recovering a definition sets its state and value, appends an event under the definition's id and
 * pushes the change on the box hub. Confirming only sets the state and pushes. Handlers parse JSON
 * bodies with case-insensitive names and make every lookup and change under a lock on the state.
 * Event queries return newest first within the millisecond window, capped by a positive limit.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudStandIn
{
    public class AlarmDefRecord
    {
        public long Id { get; set; }
        public long BoxId { get; set; }
        public long GroupUid { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        /// <summary>The current state: 0 triggered, 1 recovered, 2 confirmed (AlarmState).</summary>
        public int State { get; set; }
        public string Value { get; set; }
        /// <summary>The other fields the client gave (camelCase), echoed by the V2 reads.</summary>
        public JsonObject Fields { get; set; } = new JsonObject();
    }

    public class AlarmEventRecord
    {
        public long Uid { get; set; }
        public long BoxId { get; set; }
        public DateTime Timestamp { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Message { get; set; }
        public int State { get; set; }
    }

    public class AlarmGroupRecord
    {
        public long Uid { get; set; }
        public long BoxId { get; set; }
        public string Name { get; set; }
    }

    public class AlarmContactRecord
    {
        public long Uid { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Alarm definitions with their current state, alarm events, box alarm groups and contacts.</summary>
    public partial class CloudState
    {
        public const int AlarmTriggered = 0;
        public const int AlarmRecovered = 1;
        public const int AlarmConfirmed = 2;

        private bool _alarmsLoaded;
        private readonly List<AlarmDefRecord> _alarmDefs = new List<AlarmDefRecord>();
        private readonly List<AlarmEventRecord> _alarmEvents = new List<AlarmEventRecord>();
        private readonly List<AlarmGroupRecord> _alarmGroups = new List<AlarmGroupRecord>();
        private readonly List<AlarmContactRecord> _alarmContacts = new List<AlarmContactRecord>();

        public List<AlarmDefRecord> AlarmDefs => LoadAlarms(_alarmDefs);
        public List<AlarmEventRecord> AlarmEvents => LoadAlarms(_alarmEvents);
        public List<AlarmGroupRecord> AlarmGroups => LoadAlarms(_alarmGroups);
        public List<AlarmContactRecord> AlarmContacts => LoadAlarms(_alarmContacts);

        /// <summary>Triggers a box's alarm: records the event and pushes alarmTriggered. False when the box has no such alarm.</summary>
        public bool RaiseAlarm(BoxRecord box, long defId, string value)
        {
            return ChangeAlarm(box, defId, value, AlarmTriggered, (def, now) => new
            {
                t = new DateTimeOffset(now).ToUnixTimeMilliseconds(),
                id = def.Id,
                value,
                boxId = box.Id,
                name = def.Name,
                status = 0,
                msg = def.Message
            });
        }

        /// <summary>Recovers a box's alarm: records the event and pushes alarmRecovered. False when the box has no such alarm.</summary>
        public bool ClearAlarm(BoxRecord box, long defId, string value)
        {
            return ChangeAlarm(box, defId, value, AlarmRecovered, (def, now) => new
            {
                t = new DateTimeOffset(now).ToUnixTimeMilliseconds(),
                id = def.Id,
                value,
                boxId = box.Id,
                name = def.Name,
                msg = def.Message
            });
        }

        /// <summary>Confirms an alarm and pushes alarmConfirmed. False when no such alarm is defined.</summary>
        public bool ConfirmAlarm(long defId)
        {
            lock (this)
            {
                var def = AlarmDefs.FirstOrDefault(d => d.Id == defId);
                var box = def == null ? null : FindBox(def.BoxId);
                if (box == null)
                {
                    return false;
                }
                def.State = AlarmConfirmed;
                BoxHub.Push("alarmConfirmed", box.SessionId,
                    new[] { new { id = def.Id, value = def.Value, boxId = box.Id, name = def.Name, msg = def.Message } }, box.Id);
                return true;
            }
        }

        private bool ChangeAlarm(BoxRecord box, long defId, string value, int newState, Func<AlarmDefRecord, DateTime, object> item)
        {
            lock (this)
            {
                var def = AlarmDefs.FirstOrDefault(d => d.Id == defId && d.BoxId == box.Id);
                if (def == null)
                {
                    return false;
                }
                var now = DateTime.UtcNow;
                def.State = newState;
                def.Value = value;
                AlarmEvents.Add(new AlarmEventRecord
                {
                    Uid = def.Id, BoxId = box.Id, Timestamp = now, Name = def.Name, Value = value, Message = def.Message, State = newState
                });
                BoxHub.Push(newState == AlarmTriggered ? "alarmTriggered" : "alarmRecovered", box.SessionId, new[] { item(def, now) }, box.Id);
                return true;
            }
        }

        private List<T> LoadAlarms<T>(List<T> list)
        {
            lock (this)
            {
                if (!_alarmsLoaded)
                {
                    _alarmsLoaded = true;
                    var seed = Seed["alarms"];
                    _alarmDefs.AddRange(seed["definitions"].Deserialize<List<AlarmDefRecord>>(StandIn.Json));
                    _alarmEvents.AddRange(seed["events"].Deserialize<List<AlarmEventRecord>>(StandIn.Json));
                    _alarmGroups.AddRange(seed["groups"].Deserialize<List<AlarmGroupRecord>>(StandIn.Json));
                    _alarmContacts.AddRange(seed["contacts"].Deserialize<List<AlarmContactRecord>>(StandIn.Json));
                }
                return list;
            }
        }
    }

    /// <summary>Alarm definitions (first API and V2), events, confirmation, box alarm groups and contacts.</summary>
    public static partial class Routes
    {
        static partial void MapAlarms(Api api)
        {
            var state = api.State;

            // First API: the body carries no name, so a definition shows its alarm message as its name.
            api.Box.MapPut("alarm/def", async (HttpRequest request) =>
            {
                var body = await AlarmBody(request);
                lock (state)
                {
                    var box = state.FindBox((long)body["boxId"]);
                    var error = AlarmDefError(state, box, (long)body["alarmGroupUid"]);
                    if (error != null)
                    {
                        return error;
                    }
                    var def = new AlarmDefRecord { Id = state.NextId(), BoxId = box.Id, State = CloudState.AlarmRecovered };
                    SetAlarmDef(def, body);
                    state.AlarmDefs.Add(def);
                    return Results.Json(def.Id);
                }
            });

            api.Box.MapPost("alarm/def", async (HttpRequest request) =>
            {
                var body = await AlarmBody(request);
                lock (state)
                {
                    var def = state.AlarmDefs.FirstOrDefault(d => d.Id == (long)body["alarmDefUid"]);
                    if (def == null)
                    {
                        return Results.NotFound();
                    }
                    var error = AlarmDefError(state, state.FindBox(def.BoxId), (long)body["alarmGroupUid"]);
                    if (error != null)
                    {
                        return error;
                    }
                    SetAlarmDef(def, body);
                    return Results.Ok();
                }
            });

            api.Box.MapDelete("alarm/def/{uid:long}", (long uid) =>
            {
                lock (state)
                {
                    var def = state.AlarmDefs.FirstOrDefault(d => d.Id == uid);
                    var box = def == null ? null : state.FindBox(def.BoxId);
                    if (def == null || box == null)
                    {
                        return def == null ? Results.NotFound() : Results.StatusCode(406);
                    }
                    if (box.ConnectionState != CloudState.Online)
                    {
                        return Results.StatusCode(425);
                    }
                    state.AlarmDefs.Remove(def);
                    return Results.Ok();
                }
            });

            api.Box.MapGet("alarm/def/{uid:long}", (long uid) =>
            {
                lock (state)
                {
                    var def = state.AlarmDefs.FirstOrDefault(d => d.Id == uid);
                    return def == null ? Results.NotFound() : Results.Json(Monitored(def));
                }
            });

            api.Box.MapGet("box/{boxUid:long}/alarm/def", (long boxUid) =>
            {
                lock (state)
                {
                    return Results.Json(state.AlarmDefs.Where(d => d.BoxId == boxUid).Select(Monitored).ToList());
                }
            });

            // V2: the box by number; a DTO's fields besides id and name are kept and echoed.
            api.Box.MapGet("v2/box/alarm", (string boxNo) =>
            {
                lock (state)
                {
                    var box = state.FindBox(boxNo);
                    return box == null ? Routes.Coded("BoxNotFound") : Results.Json(state.AlarmDefs.Where(d => d.BoxId == box.Id).Select(AlarmDto).ToList());
                }
            });

            api.Box.MapPost("v2/box/alarm/get", async (string boxNo, HttpRequest request) =>
            {
                var ids = (await AlarmBody(request)).AsArray().Select(i => (long)i).ToList();
                lock (state)
                {
                    var box = state.FindBox(boxNo);
                    return box == null ? Routes.Coded("BoxNotFound")
                        : Results.Json(state.AlarmDefs.Where(d => d.BoxId == box.Id && ids.Contains(d.Id)).Select(AlarmDto).ToList());
                }
            });

            api.Box.MapPut("v2/box/alarm", async (string boxNo, HttpRequest request) =>
            {
                var items = (await AlarmBody(request)).AsArray();
                lock (state)
                {
                    var box = state.FindBox(boxNo);
                    var names = items.Select(i => (string)i["name"]).ToList();
                    var error = box == null ? Routes.Coded("BoxNotFound")
                        : box.ConnectionState != CloudState.Online ? Routes.Coded("BoxOffLine")
                        : names.Distinct().Count() < names.Count || state.AlarmDefs.Any(d => d.BoxId == box.Id && names.Contains(d.Name))
                            ? Routes.Coded("AlarmItemNameExists") : null;
                    if (error != null)
                    {
                        return error;
                    }
                    var ids = new List<long>();
                    foreach (var item in items)
                    {
                        var def = new AlarmDefRecord { Id = state.NextId(), BoxId = box.Id, State = CloudState.AlarmRecovered };
                        SetAlarmDto(def, item.AsObject());
                        state.AlarmDefs.Add(def);
                        ids.Add(def.Id);
                    }
                    return Results.Json(ids);
                }
            });

            api.Box.MapPost("v2/box/alarm", async (string boxNo, HttpRequest request) =>
            {
                var items = (await AlarmBody(request)).AsArray();
                lock (state)
                {
                    var box = state.FindBox(boxNo);
                    var defs = items.Select(i => state.AlarmDefs.FirstOrDefault(d => box != null && d.BoxId == box.Id && d.Id == (long)i["id"])).ToList();
                    var error = box == null ? Routes.Coded("BoxNotFound")
                        : box.ConnectionState != CloudState.Online ? Routes.Coded("BoxOffLine")
                        : defs.Contains(null) ? Routes.Coded("AlarmItemNotExists")
                        : items.Any(i => state.AlarmDefs.Any(d => d.BoxId == box.Id && d.Id != (long)i["id"] && d.Name == (string)i["name"]))
                            ? Routes.Coded("AlarmItemNameExists") : null;
                    if (error != null)
                    {
                        return error;
                    }
                    for (var i = 0; i < defs.Count; i++)
                    {
                        SetAlarmDto(defs[i], items[i].AsObject());
                    }
                    return Results.Ok();
                }
            });

            api.Box.MapPost("v2/box/alarm/del", async (string boxNo, HttpRequest request) =>
            {
                var ids = (await AlarmBody(request)).AsArray().Select(i => (long)i).ToList();
                lock (state)
                {
                    var box = state.FindBox(boxNo);
                    var error = box == null ? Routes.Coded("BoxNotFound")
                        : box.ConnectionState != CloudState.Online ? Routes.Coded("BoxOffLine")
                        : ids.Any(id => !state.AlarmDefs.Any(d => d.BoxId == box.Id && d.Id == id)) ? Routes.Coded("AlarmItemNotExists") : null;
                    if (error != null)
                    {
                        return error;
                    }
                    state.AlarmDefs.RemoveAll(d => d.BoxId == box.Id && ids.Contains(d.Id));
                    return Results.Ok();
                }
            });

            api.Box.MapPost("alarm/{uid:long}/confirm", (long uid) =>
                state.ConfirmAlarm(uid) ? Results.Ok() : Results.NotFound());

            // Events: newest first, within [beginTime, endTime] (JS ms), at most limit when positive.
            api.Box.MapGet("v2/box/{boxUid:long}/alarm/data", (long boxUid, long beginTime, long endTime, int limit, string name, string realname) =>
            {
                lock (state)
                {
                    return Results.Json(AlarmEventsIn(state, e => e.BoxId == boxUid
                        && (string.IsNullOrEmpty(name) || e.Name == name) && (string.IsNullOrEmpty(realname) || e.Name == realname), beginTime, endTime, limit));
                }
            });

            api.Box.MapPost("v2/alarm/data", async (HttpRequest request) =>
            {
                var query = await AlarmBody(request);
                var ids = query["ids"].AsArray().Select(i => (long)i).ToList();
                lock (state)
                {
                    return Results.Json(AlarmEventsIn(state, e => ids.Contains(e.Uid), (long)query["beginTime"], (long)query["endTime"], (int)query["limit"]));
                }
            });

            // Box alarm groups (V2): the body carries BoxId, the box's uid.
            api.Box.MapPost("v2/alarm/group/get", async (HttpRequest request) =>
            {
                var boxId = (long)(await AlarmBody(request))["id"];
                lock (state)
                {
                    return Results.Json(state.AlarmGroups.Where(g => g.BoxId == boxId).Select(g => new { uid = g.Uid, name = g.Name }).ToList());
                }
            });

            api.Box.MapPut("v2/alarm/group", async (HttpRequest request) =>
            {
                var body = await AlarmBody(request);
                lock (state)
                {
                    var boxId = (long)body["boxId"];
                    if (state.AlarmGroups.Any(g => g.BoxId == boxId && g.Name == (string)body["name"]))
                    {
                        return Routes.Coded("BoxAlarmGroupNameExists");
                    }
                    state.AlarmGroups.Add(new AlarmGroupRecord { Uid = state.NextId(), BoxId = boxId, Name = (string)body["name"] });
                    return Results.Ok();
                }
            });

            api.Box.MapPost("v2/alarm/group", async (HttpRequest request) =>
            {
                var body = await AlarmBody(request);
                lock (state)
                {
                    var group = state.AlarmGroups.FirstOrDefault(g => g.BoxId == (long)body["boxId"] && g.Uid == (long)body["uid"]);
                    if (group == null)
                    {
                        return Routes.Coded("BoxAlarmGroupNotExists");
                    }
                    if (state.AlarmGroups.Any(g => g != group && g.BoxId == group.BoxId && g.Name == (string)body["name"]))
                    {
                        return Routes.Coded("BoxAlarmGroupNameExists");
                    }
                    group.Name = (string)body["name"];
                    return Results.Ok();
                }
            });

            api.Box.MapPost("v2/alarm/group/del", async (HttpRequest request) =>
            {
                var body = await AlarmBody(request);
                lock (state)
                {
                    var group = state.AlarmGroups.FirstOrDefault(g => g.BoxId == (long)body["boxId"] && g.Uid == (long)body["uid"]);
                    if (group == null)
                    {
                        return Routes.Coded("BoxAlarmGroupNotExists");
                    }
                    if (state.AlarmDefs.Any(d => d.GroupUid == group.Uid))
                    {
                        return Routes.Coded("AlarmItemHasExistsCannotRemoveGroup");
                    }
                    state.AlarmGroups.Remove(group);
                    return Results.Ok();
                }
            });

            // Alarm contacts belong to the account; the client reaches them through boxserver/url.
            api.Box.MapGet("v2/contacts", () =>
            {
                lock (state)
                {
                    return Results.Json(state.AlarmContacts.Select(c => new { uid = c.Uid, name = c.Name }).ToList());
                }
            });

            api.Box.MapPut("v2/contact", async (HttpRequest request) =>
            {
                var name = (string)(await AlarmBody(request))["name"];
                lock (state)
                {
                    if (state.AlarmContacts.Any(c => c.Name == name))
                    {
                        return Routes.Coded("AlarmContactNameExists");
                    }
                    state.AlarmContacts.Add(new AlarmContactRecord { Uid = state.NextId(), Name = name });
                    return Results.Ok();
                }
            });

            api.Box.MapPost("v2/contact", async (HttpRequest request) =>
            {
                var body = await AlarmBody(request);
                lock (state)
                {
                    var contact = state.AlarmContacts.FirstOrDefault(c => c.Uid == (long)body["uid"]);
                    if (contact == null)
                    {
                        return Routes.Coded("AlarmContactNotExists");
                    }
                    if (state.AlarmContacts.Any(c => c != contact && c.Name == (string)body["name"]))
                    {
                        return Routes.Coded("AlarmContactNameExists");
                    }
                    contact.Name = (string)body["name"];
                    return Results.Ok();
                }
            });

            api.Box.MapDelete("v2/contact/{uid:long}", (long uid) =>
            {
                lock (state)
                {
                    return state.AlarmContacts.RemoveAll(c => c.Uid == uid) == 0 ? Routes.Coded("AlarmContactNotExists") : Results.Ok();
                }
            });
        }

        private static async Task<JsonNode> AlarmBody(HttpRequest request)
        {
            return await JsonNode.ParseAsync(request.Body, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
        }

        /// <summary>The first API's answer for a box that is offline (425) or an alarm group the box lacks (452).</summary>
        private static IResult AlarmDefError(CloudState state, BoxRecord box, long groupUid)
        {
            if (box == null)
            {
                return Results.StatusCode(406);
            }
            if (box.ConnectionState != CloudState.Online)
            {
                return Results.StatusCode(425);
            }
            return state.AlarmGroups.Any(g => g.Uid == groupUid && g.BoxId == box.Id) ? null : Results.StatusCode(452);
        }

        private static void SetAlarmDef(AlarmDefRecord def, JsonNode body)
        {
            def.GroupUid = (long)body["alarmGroupUid"];
            def.Name = def.Message = (string)body["alarmMessage"];
            foreach (var field in body.AsObject().Where(f => !string.Equals(f.Key, "alarmDefUid", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(f.Key, "boxId", StringComparison.OrdinalIgnoreCase)))
            {
                def.Fields[JsonNamingPolicy.CamelCase.ConvertName(field.Key)] = field.Value?.DeepClone();
            }
        }

        private static void SetAlarmDto(AlarmDefRecord def, JsonObject item)
        {
            def.Name = (string)item["name"];
            foreach (var field in item.Where(f => !string.Equals(f.Key, "id", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(f.Key, "name", StringComparison.OrdinalIgnoreCase)))
            {
                def.Fields[JsonNamingPolicy.CamelCase.ConvertName(field.Key)] = field.Value?.DeepClone();
            }
        }

        private static object Monitored(AlarmDefRecord def)
        {
            return new { alarmDefinitionId = def.Id, alarmDefinitionName = def.Name, state = def.State };
        }

        private static JsonObject AlarmDto(AlarmDefRecord def)
        {
            var dto = def.Fields.DeepClone().AsObject();
            dto["id"] = def.Id;
            dto["name"] = def.Name;
            return dto;
        }

        private static List<AlarmEventRecord> AlarmEventsIn(CloudState state, Func<AlarmEventRecord, bool> match, long begin, long end, int limit)
        {
            var events = state.AlarmEvents.Where(e => match(e) && new DateTimeOffset(e.Timestamp).ToUnixTimeMilliseconds() is var t && t >= begin && t <= end)
                .OrderByDescending(e => e.Timestamp);
            return (limit > 0 ? events.Take(limit) : events).ToList();
        }
    }
}
