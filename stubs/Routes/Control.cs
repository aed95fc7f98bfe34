/*
 * Lets a caller act as a box. Each event is checked against the box's number, changes CloudState
 * while holding its lock, and then sends the matching hub messages after the lock is released, so
 * that clients see the change as if the box had made it.
 */
using System.Text.Json.Nodes;

namespace CloudStandIn
{
    /// <summary>
    /// The control route: POST /control/{boxNo} with {"event": ...} plays the box for what a box
    /// does by itself, and the stand-in pushes what follows from it. Tests and the example call it.
    /// </summary>
    public static partial class Routes
    {
        static partial void MapControl(Api api)
        {
            var state = api.State;

            // The main server's snapshot of the boxes' states and triggered alarm counts.
            api.Main.MapPost("v2/box/state/alarm", (List<string> boxNos) =>
                boxNos.Select(state.FindBox).Where(b => b != null).Select(b => new
                {
                    boxNo = b.BoxNo,
                    boxId = b.Id,
                    state = b.ConnectionState,
                    alarmCount = state.AlarmDefs.Count(d => d.BoxId == b.Id && d.State == CloudState.AlarmTriggered)
                }).ToList());
            api.Root.MapPost("/control/{boxNo}", (string boxNo, JsonObject body) =>
            {
                var box = state.FindBox(boxNo);
                if (box == null)
                {
                    return Results.NotFound();
                }
                switch ((string)body["event"])
                {
                    case "state":
                        int old, now = (int)body["state"];
                        lock (state)
                        {
                            old = box.ConnectionState;
                            box.ConnectionState = now;
                            state.StateLog.Add((box.Id, DateTime.UtcNow, now));
                            if (now == CloudState.Online)
                            {
                                box.SessionId++;
                            }
                        }
                        state.BoxHub.Push("boxConnectionStateChanged", box.SessionId, box.Id, old, now);
                        state.BoxHub.Push("boxConnStateChanged", (object)new[] { new { boxUid = box.Id, newState = now } });
                        break;
                    case "location":
                        lock (state)
                        {
                            state.Locations[box.BoxNo] = body;
                        }
                        state.MainHub.Push("boxlocationNotify", new
                        {
                            boxId = box.Id,
                            boxNo = box.BoxNo,
                            latitude = (double)body["latitude"],
                            longitude = (double)body["longitude"],
                            radius = (int)body["radius"],
                            address = (string)body["address"]
                        });
                        break;
                    case "alarm":
                    case "recover":
                        var changed = (string)body["event"] == "alarm"
                            ? state.RaiseAlarm(box, (long)body["alarmId"], (string)body["value"])
                            : state.ClearAlarm(box, (long)body["alarmId"], (string)body["value"]);
                        if (!changed)
                        {
                            return Results.NotFound();
                        }
                        break;
                    case "value":
                        var point = state.FindDmon(box.Id, (string)body["name"]);
                        if (point == null)
                        {
                            return Results.NotFound();
                        }
                        point.Value = (string)body["value"];
                        state.BoxHub.Push("dMonUpdateValue", box.SessionId, new[] { state.DmonValueItem(point) }, box.Id);
                        break;
                    case "batchWrite":
                        List<DmonWriteRecord> written;
                        lock (state)
                        {
                            state.MultiWrites.TryGetValue((int)body["requestId"], out written);
                        }
                        if (written == null)
                        {
                            return Results.NotFound();
                        }
                        var writtenAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                        state.BoxHub.Push("batchWriteStateChanged", (object)written.Where(w => w.BoxNo == box.BoxNo)
                            .Select(w => new { requestId = (int)body["requestId"], dmonId = w.DmonId, value = w.Value, result = w.Result, lastWriteTime = writtenAt }).ToArray());
                        break;
                    case "debug":
                        state.BoxHub.Push("debugMessage", (string)body["message"]);
                        break;
                    case "drop":
                        state.MainHub.DropAll();
                        state.BoxHub.DropAll();
                        break;
                    default:
                        return Results.BadRequest();
                }
                return Results.Ok();
            });
        }
    }
}
