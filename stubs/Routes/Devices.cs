/*
 * Serves the device routes: device specs and features read from the seed data, per-box device
 * lists, PLC configuration downloads, VNC relay checks and MQTT settings. Per-box state lives in a
 * BoxDevices object that CloudState.DevicesOf creates on first request and keeps by box id, so
 * every route sees the same object for a box. The configuration PUT stores the base64-decoded
 * bytes. The firmware update then turns those bytes into both the device list and the running
 * list, naming each device from the spec whose id matches the PLC id. Opening VNC succeeds only
 * when the seed lists the device for that box, the relay address equals the request host, and the
 * token came from IssueVncToken. DeviceBox returns the error answer for an unknown box, and for an
 * offline box on calls that command it.
 */
using System.Text.Json.Nodes;

namespace CloudStandIn
{
    /// <summary>A PLC configuration the box was given (the bytes decoded from base64), per port.</summary>
    public record PlcConfig(int PortNo, long PlcId, byte[] Config);

    /// <summary>A device the box runs.</summary>
    public record PlcDeviceRecord(long DeviceId, int PortNo, string Name);

    public record MqttRecord(string Host, int Port);

    public record PlcConfigItem(string Config, int PortNo, long PlcId);

    public record PlcConfigBody(List<PlcConfigItem> Devices);

    public record OpenVncBody(long PlcId, string VncIp, int VncPort, string Token, string Ip, int Port);

    /// <summary>What a box was given: PLC configuration, the devices it runs, MQTT settings.</summary>
    public class BoxDevices
    {
        /// <summary>Downloaded by DownLoadPlcs; the box runs it after a firmware update.</summary>
        public List<PlcConfig> PlcConfigs { get; set; } = new List<PlcConfig>();
        public List<PlcDeviceRecord> Plcs { get; set; } = new List<PlcDeviceRecord>();
        /// <summary>The devices the box runs once a download was restarted; until then, those of seed.json.</summary>
        public List<PlcDeviceRecord> Running { get; set; }
        public MqttRecord Mqtt { get; set; }
        /// <summary>"dmon" and/or "alarm" once the box synced those items to MQTT.</summary>
        public HashSet<string> MqttSynced { get; } = new HashSet<string>();
    }

    public partial class CloudState
    {
        private readonly Dictionary<long, BoxDevices> _boxDevices = new Dictionary<long, BoxDevices>();
        private readonly HashSet<string> _vncTokens = new HashSet<string>();

        public BoxDevices DevicesOf(BoxRecord box)
        {
            lock (this)
            {
                if (!_boxDevices.TryGetValue(box.Id, out var devices))
                {
                    _boxDevices[box.Id] = devices = new BoxDevices();
                }
                return devices;
            }
        }

        public JsonArray DeviceSpecs => Seed["devices"]["specs"].AsArray();

        /// <summary>A VNC relay token the main server hands out; a box opens VNC only with one of these.</summary>
        public string IssueVncToken()
        {
            lock (this)
            {
                var token = Guid.NewGuid().ToString("N");
                _vncTokens.Add(token);
                return token;
            }
        }

        public bool VncTokenIssued(string token)
        {
            lock (this)
            {
                return token != null && _vncTokens.Contains(token);
            }
        }
    }

    public static partial class Routes
    {
        /// <summary>Box type 0 (RK9738) takes only the PLC configuration bytes, not a V2 device list.</summary>
        private const int NoV2DownloadBoxType = 0;

        static partial void MapDevices(Api api)
        {
            var state = api.State;

            api.Main.MapGet("device/spec", () => Results.Json(state.DeviceSpecs));

            api.Main.MapGet("device/spec/{boxType:int}", (int boxType) =>
                Results.Json(state.DeviceSpecs.Where(s => s["boxTypes"].AsArray().Any(t => (int)t == boxType)).ToList()));

            api.Main.MapGet("device/{id:int}/spec", (int id) =>
            {
                var spec = state.DeviceSpecs.FirstOrDefault(s => (int)s["id"] == id);
                return spec == null ? Results.NotFound() : Results.Json(spec);
            });

            api.Main.MapGet("feature/getFeatures", (HttpRequest request) =>
            {
                var features = state.Seed["devices"]["features"][state.Subject(request)];
                return features == null ? Results.NotFound() : Results.Json(features);
            });

            api.Main.MapGet("vnc/api/server", (HttpRequest request) =>
                Results.Json(new { ip = request.Host.Host, port = request.Host.Port, token = state.IssueVncToken() }));

            api.Box.MapGet("v2/box/device", (string boxNo) =>
                DeviceBox(state, boxNo, false, out var box) ?? Results.Json(state.DevicesOf(box).Plcs));

            api.Box.MapPost("v2/box/device", (string boxNo, List<PlcDeviceRecord> plcs) =>
            {
                var error = DeviceBox(state, boxNo, true, out var box);
                if (error != null)
                {
                    return error;
                }
                if (box.BoxType == NoV2DownloadBoxType)
                {
                    return Coded("BoxUnSupportDownloadPlcConfig");
                }
                state.DevicesOf(box).Plcs = plcs;
                return Results.Ok();
            });

            api.Box.MapPut("box/{uid:long}/device/config", (long uid, PlcConfigBody body) =>
            {
                var box = state.FindBox(uid);
                if (box == null)
                {
                    return Results.NotFound();
                }
                if (box.ConnectionState != CloudState.Online)
                {
                    return Results.StatusCode(425);
                }
                state.DevicesOf(box).PlcConfigs = body.Devices.Select(d => new PlcConfig(d.PortNo, d.PlcId, Convert.FromBase64String(d.Config))).ToList();
                return Results.Ok();
            });

            api.Box.MapPost("box/{uid:long}/firmware/update", (long uid) =>
            {
                var box = state.FindBox(uid);
                if (box == null)
                {
                    return Results.NotFound();
                }
                if (box.ConnectionState != CloudState.Online)
                {
                    return Results.StatusCode(424);
                }
                var devices = state.DevicesOf(box);
                devices.Plcs = devices.Running = devices.PlcConfigs.Select(c => new PlcDeviceRecord(c.PlcId, c.PortNo,
                    (string)state.DeviceSpecs.FirstOrDefault(s => (long)s["id"] == c.PlcId)?["name"])).ToList();
                return Results.Ok();
            });

            api.Box.MapGet("v2/box/plcdevice/vnc", (string boxNo) =>
                DeviceBox(state, boxNo, false, out var box) ?? Results.Json(VncDevices(state, box)));

            api.Box.MapPost("v2/box/openvnc", (string boxNo, OpenVncBody body, HttpRequest request) =>
            {
                var error = DeviceBox(state, boxNo, true, out var box);
                if (error != null)
                {
                    return error;
                }
                var device = VncDevices(state, box).FirstOrDefault(v => string.IsNullOrEmpty(body.Ip)
                    ? (long)v["plcId"] == body.PlcId
                    : (string)v["ip"] == body.Ip && (int)v["port"] == body.Port);
                var relayed = body.VncIp == request.Host.Host && body.VncPort == request.Host.Port;
                return Results.Json(new { result = device != null && relayed && state.VncTokenIssued(body.Token) ? 0 : 1 });
            });

            api.Box.MapPost("v2/box/mqttsetting", (string boxNo, MqttRecord setting) =>
            {
                var error = DeviceBox(state, boxNo, true, out var box);
                if (error != null)
                {
                    return error;
                }
                state.DevicesOf(box).Mqtt = setting;
                return Results.Ok();
            });

            api.Box.MapGet("v2/box/mqttsetting", (string boxNo) =>
                DeviceBox(state, boxNo, false, out var box) ?? Results.Json(state.DevicesOf(box).Mqtt));

            api.Box.MapPost("v2/box/mqtt/dmonsetting", (string boxNo) => MqttSync(state, boxNo, "dmon"));

            api.Box.MapPost("v2/box/mqtt/alarmsetting", (string boxNo) => MqttSync(state, boxNo, "alarm"));
        }

        /// <summary>Null when the box is known (and online, where the call commands the box); else the answer.</summary>
        private static IResult DeviceBox(CloudState state, string boxNo, bool commands, out BoxRecord box)
        {
            box = state.FindBox(boxNo);
            if (box == null)
            {
                return Coded("BoxDeviceNotExists");
            }
            return commands && box.ConnectionState != CloudState.Online ? Coded("BoxOffLine") : null;
        }

        private static IEnumerable<JsonNode> VncDevices(CloudState state, BoxRecord box)
        {
            return state.Seed["devices"]["vnc"][box.BoxNo]?.AsArray() ?? new JsonArray();
        }

        private static IResult MqttSync(CloudState state, string boxNo, string items)
        {
            var error = DeviceBox(state, boxNo, true, out var box);
            if (error != null)
            {
                return error;
            }
            var devices = state.DevicesOf(box);
            lock (state)
            {
                devices.MqttSynced.Add(items);
            }
            return Results.Ok();
        }
    }
}
