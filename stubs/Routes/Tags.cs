/*
 * Keeps each box's macro scripts, execute plans and tags in memory, loaded on first use from the
 * seed's "tags" entry for the box number and cached by box id, and maps HTTP routes over them.
 * Each route goes through OnBox, which answers NotFound for an unknown box number and otherwise
 * runs its handler under the lock on the CloudState. New ids come from state.NextId, and missing
 * ids and name clashes give a Coded error name. OnDeviceTags answers DeviceTagNotFound when the
 * box's device-tag list is null. Publish and device-tag sync change nothing and return Ok.
 */
using System.Text.Json;

namespace CloudStandIn
{
    public class MacroScriptRecord
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Script { get; set; }
    }

    public class ExecutePlanRecord
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long MacroScriptId { get; set; }
        public string Schedule { get; set; }
    }

    public class AddressTagRecord
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class DeviceTagRecord
    {
        public long Uid { get; set; }
        public string Name { get; set; }
    }

    /// <summary>One box's macro scripts, execute plans, address tags and device tags.</summary>
    public class BoxTags
    {
        public List<MacroScriptRecord> MacroScripts { get; set; } = new List<MacroScriptRecord>();
        public List<ExecutePlanRecord> ExecutePlans { get; set; } = new List<ExecutePlanRecord>();
        public List<AddressTagRecord> AddressTags { get; set; } = new List<AddressTagRecord>();
        /// <summary>Null (seed "deviceTags": null) when the box has no device-tag support.</summary>
        public List<DeviceTagRecord> DeviceTags { get; set; } = new List<DeviceTagRecord>();
    }

    /// <summary>The ids a get-single, remove or sync body names.</summary>
    public class TagSelection
    {
        public long Id { get; set; }
        public List<long> Ids { get; set; }
        public List<long> Uids { get; set; }
    }

    public partial class CloudState
    {
        private readonly Dictionary<long, BoxTags> _tags = new Dictionary<long, BoxTags>();

        /// <summary>The box's scripts, plans and tags; at first use, the seed's "tags" entry for its box number. Call under the state lock.</summary>
        public BoxTags TagsOf(BoxRecord box)
        {
            if (!_tags.TryGetValue(box.Id, out var tags))
            {
                tags = Seed["tags"]?[box.BoxNo]?.Deserialize<BoxTags>(StandIn.Json) ?? new BoxTags();
                _tags[box.Id] = tags;
            }
            return tags;
        }
    }

    /// <summary>Macro scripts, execute plans, address tags and device tags on the comm server.</summary>
    public static partial class Routes
    {
        static partial void MapTags(Api api)
        {
            var state = api.State;

            IResult OnBox(string boxNo, Func<BoxTags, IResult> answer)
            {
                var box = state.FindBox(boxNo);
                if (box == null)
                {
                    return Results.NotFound();
                }
                lock (state)
                {
                    return answer(state.TagsOf(box));
                }
            }

            IResult OnDeviceTags(string boxNo, Func<List<DeviceTagRecord>, IResult> answer)
            {
                return OnBox(boxNo, t => t.DeviceTags == null ? Coded("DeviceTagNotFound") : answer(t.DeviceTags));
            }

            // Macro scripts.
            api.Box.MapGet("v2/box/macroscript", (string boxNo) => OnBox(boxNo, t => Results.Json(t.MacroScripts)));

            api.Box.MapPost("v2/box/macroscript/get/single", (string boxNo, TagSelection body) => OnBox(boxNo, t =>
            {
                var script = t.MacroScripts.FirstOrDefault(s => s.Id == body.Id);
                return script == null ? Coded("BoxMarcoScriptNotExists") : Results.Json(script);
            }));

            api.Box.MapPut("v2/box/macroscript", (string boxNo, MacroScriptRecord body) => OnBox(boxNo, t =>
            {
                if (t.MacroScripts.Any(s => s.Name == body.Name))
                {
                    return Coded("BoxMacroScriptNameHasExists");
                }
                body.Id = state.NextId();
                t.MacroScripts.Add(body);
                return Results.Json(body.Id);
            }));

            api.Box.MapPost("v2/box/macroscript", (string boxNo, MacroScriptRecord body) => OnBox(boxNo, t =>
            {
                var index = t.MacroScripts.FindIndex(s => s.Id == body.Id);
                if (index < 0)
                {
                    return Coded("BoxMarcoScriptNotExists");
                }
                if (t.MacroScripts.Any(s => s.Name == body.Name && s.Id != body.Id))
                {
                    return Coded("BoxMacroScriptNameHasExists");
                }
                t.MacroScripts[index] = body;
                return Results.Ok();
            }));

            api.Box.MapPost("v2/box/macroscript/del", (string boxNo, TagSelection body) => OnBox(boxNo, t =>
                t.MacroScripts.RemoveAll(s => s.Id == body.Id) == 0 ? Coded("BoxMarcoScriptNotExists") : Results.Ok()));

            // Execute plans.
            api.Box.MapGet("v2/box/executeplan", (string boxNo) => OnBox(boxNo, t => Results.Json(t.ExecutePlans)));

            api.Box.MapPost("v2/box/executeplan/get/single", (string boxNo, TagSelection body) => OnBox(boxNo, t =>
            {
                var plan = t.ExecutePlans.FirstOrDefault(p => p.Id == body.Id);
                return plan == null ? Coded("BoxMacroExecutePlanNotExists") : Results.Json(plan);
            }));

            api.Box.MapPut("v2/box/executeplan", (string boxNo, ExecutePlanRecord body) => OnBox(boxNo, t =>
            {
                if (t.MacroScripts.All(s => s.Id != body.MacroScriptId))
                {
                    return Coded("BoxMarcoScriptNotExists");
                }
                body.Id = state.NextId();
                t.ExecutePlans.Add(body);
                return Results.Json(body.Id);
            }));

            api.Box.MapPost("v2/box/executeplan", (string boxNo, ExecutePlanRecord body) => OnBox(boxNo, t =>
            {
                var index = t.ExecutePlans.FindIndex(p => p.Id == body.Id);
                if (index < 0)
                {
                    return Coded("BoxMacroExecutePlanNotExists");
                }
                if (t.MacroScripts.All(s => s.Id != body.MacroScriptId))
                {
                    return Coded("BoxMarcoScriptNotExists");
                }
                t.ExecutePlans[index] = body;
                return Results.Ok();
            }));

            api.Box.MapPost("v2/box/executeplan/del", (string boxNo, TagSelection body) => OnBox(boxNo, t =>
                t.ExecutePlans.RemoveAll(p => p.Id == body.Id) == 0 ? Coded("BoxMacroExecutePlanNotExists") : Results.Ok()));

            api.Box.MapPost("v2/box/macro/sync", (string boxNo, TagSelection body) => OnBox(boxNo, t =>
                t.ExecutePlans.Any(p => p.Id == body.Id) ? Results.Ok() : Coded("BoxMacroExecutePlanNotExists")));

            api.Box.MapPost("v2/box/macro/publish", (string boxNo) => OnBox(boxNo, t => Results.Ok()));

            api.Box.MapDelete("v2/box/macro", (string boxNo) => OnBox(boxNo, t =>
            {
                t.MacroScripts.Clear();
                t.ExecutePlans.Clear();
                return Results.Ok();
            }));

            // Address tags.
            api.Box.MapGet("v2/box/address/tag", (string boxNo) => OnBox(boxNo, t => Results.Json(t.AddressTags)));

            api.Box.MapPost("v2/box/address/tag/single", (string boxNo, TagSelection body) => OnBox(boxNo, t =>
            {
                var tag = t.AddressTags.FirstOrDefault(a => a.Id == body.Id);
                return tag == null ? Coded("AddressTagNotFound") : Results.Json(tag);
            }));

            api.Box.MapPut("v2/box/address/tag", (string boxNo, List<AddressTagRecord> body) => OnBox(boxNo, t =>
            {
                if (body.Select(a => a.Name).Concat(t.AddressTags.Select(a => a.Name)).GroupBy(n => n).Any(g => g.Count() > 1))
                {
                    return Coded("AddressTagNameHasRepeat");
                }
                body.ForEach(a => a.Id = state.NextId());
                t.AddressTags.AddRange(body);
                return Results.Json(body.Select(a => a.Id).ToList());
            }));

            api.Box.MapPost("v2/box/address/tag", (string boxNo, List<AddressTagRecord> body) => OnBox(boxNo, t =>
            {
                if (body.Any(a => t.AddressTags.All(x => x.Id != a.Id)))
                {
                    return Coded("AddressTagNotFound");
                }
                if (body.Any(a => t.AddressTags.Any(x => x.Name == a.Name && body.All(b => b.Id != x.Id))))
                {
                    return Coded("AddressTagNameHasRepeat");
                }
                body.ForEach(a => t.AddressTags[t.AddressTags.FindIndex(x => x.Id == a.Id)] = a);
                return Results.Ok();
            }));

            api.Box.MapPost("v2/box/address/tag/del", (string boxNo, TagSelection body) => OnBox(boxNo, t =>
            {
                if (body.Ids.Any(id => t.AddressTags.All(a => a.Id != id)))
                {
                    return Coded("AddressTagNotFound");
                }
                t.AddressTags.RemoveAll(a => body.Ids.Contains(a.Id));
                return Results.Ok();
            }));

            // Device tags.
            api.Box.MapGet("v2/box/devicetag/list/all/get", (string boxNo) => OnDeviceTags(boxNo, list => Results.Json(list)));

            api.Box.MapPut("v2/box/device/tag/list", (string boxNo, List<DeviceTagRecord> body) => OnDeviceTags(boxNo, list =>
            {
                if (body.Select(d => d.Name).Concat(list.Select(d => d.Name)).GroupBy(n => n).Any(g => g.Count() > 1))
                {
                    return Coded("DeviceTagNameRepeate");
                }
                body.ForEach(d => d.Uid = state.NextId());
                list.AddRange(body);
                return Results.Json(body.Select(d => d.Uid).ToList());
            }));

            api.Box.MapPost("v2/box/device/tag/list", (string boxNo, List<DeviceTagRecord> body) => OnDeviceTags(boxNo, list =>
            {
                if (body.Any(d => list.All(x => x.Uid != d.Uid)))
                {
                    return Coded("DeviceTagNotFound");
                }
                if (body.Any(d => list.Any(x => x.Name == d.Name && body.All(b => b.Uid != x.Uid))))
                {
                    return Coded("DeviceTagNameRepeate");
                }
                body.ForEach(d => list[list.FindIndex(x => x.Uid == d.Uid)] = d);
                return Results.Ok();
            }));

            api.Box.MapPost("v2/box/device/tag/del/list", (string boxNo, TagSelection body) => OnDeviceTags(boxNo, list =>
            {
                if (body.Uids.Any(uid => list.All(d => d.Uid != uid)))
                {
                    return Coded("DeviceTagNotFound");
                }
                list.RemoveAll(d => body.Uids.Contains(d.Uid));
                return Results.Ok();
            }));

            api.Box.MapPost("v2/box/device/tag/sync", (string boxNo) => OnDeviceTags(boxNo, list => Results.Ok()));
        }
    }
}
