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
                            if (now == CloudState.Online)
                            {
                                box.SessionId++;
                            }
                        }
                        state.BoxHub.Push("boxConnectionStateChanged", box.SessionId, box.Id, old, now);
                        state.BoxHub.Push("boxConnStateChanged", (object)new[] { new { boxUid = box.Id, newState = now } });
                        break;
                    case "location":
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
