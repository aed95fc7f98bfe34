/*
 * Exercises the per-box configuration calls for macro scripts, execute plans, address tags and
 * device tags. Each gets an add, read, update and remove round trip on box 300000001. Further
 * tests check how coded failures become BoxException messages. Lists read back include entries the
 * cloud already holds for the box, such as the startup script and the every morning plan, so the
 * expected lists name those first.
 */
using ObbeNia.Contract;

namespace ObbeNia.Tests
{
    public class TagsTests
    {
        private const string Box = "300000001";

        [Fact]
        public async Task Macro_scripts_are_added_read_updated_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // AddMacroScript returns the new script's id, which the update, single read and remove
            // calls below use.
            var id = await manager.AddMacroScript(new AddMacroScriptArgs { BoxNo = Box, Name = "shutdown", Script = "SET M0 0" });
            // startup is already on the box, so the new script follows it in the list.
            Assert.Equal(new[] { "startup", "shutdown" }, (await manager.GetAllMacroScripts(new BoxArgs(Box))).Select(s => s.Name));

            await manager.UpdateMacroScript(new UpdateMacroScriptArgs { BoxNo = Box, Id = id, Name = "shutdown", Script = "SET M1 0" });
            var script = await manager.GetSingleMacroScripts(new GetSingleMacroScriptArgs { BoxNo = Box, Id = id });
            Assert.Equal(("shutdown", "SET M1 0"), (script.Name, script.Script));

            await manager.RemoveMacroScript(new RemoveMacroScriptArgs { BoxNo = Box, Id = id });
            Assert.DoesNotContain(await manager.GetAllMacroScripts(new BoxArgs(Box)), s => s.Id == id);
        }

        [Fact]
        public async Task Execute_plans_are_added_read_updated_synced_and_removed_and_RemoveAll_leaves_none()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // The plan points at script 1, and its cron-style schedule is stored as given, which
            // the read after the update confirms.
            var id = await manager.AddExecutePlan(new AddExecutePlanArgs { BoxNo = Box, Name = "noon", MacroScriptId = 1, Schedule = "0 12 * * *" });
            Assert.Equal(new[] { "every morning", "noon" }, (await manager.GetMacroExecutePlans(new BoxArgs(Box))).Select(p => p.Name));

            await manager.UpdateExecutePlan(new UpdateExecutePlanArgs { BoxNo = Box, Id = id, Name = "noon", MacroScriptId = 1, Schedule = "30 12 * * *" });
            var plan = await manager.GetSingleExecutePlan(new GetSingleExecutePlanArgs { BoxNo = Box, Id = id });
            Assert.Equal((1L, "30 12 * * *"), (plan.MacroScriptId, plan.Schedule));

            // Syncing one plan and syncing all plans are only checked to complete without an
            // error.
            await manager.SyncMacroExecutePlan(new SyncMacroExecutePlanArgs { BoxNo = Box, Id = id });
            await manager.SyncAllMacroExecutePlan(new BoxArgs(Box));
            await manager.RemoveExecutePlan(new RemoveExecutePlanArgs { BoxNo = Box, Id = id });
            Assert.Equal(new[] { "every morning" }, (await manager.GetMacroExecutePlans(new BoxArgs(Box))).Select(p => p.Name));

            // Clears scripts and plans together, so both lists read empty afterwards, including
            // the entries the box started with.
            await manager.RemoveAllMacroAndExeutePlan(new BoxArgs(Box));
            Assert.Empty(await manager.GetMacroExecutePlans(new BoxArgs(Box)));
            Assert.Empty(await manager.GetAllMacroScripts(new BoxArgs(Box)));
        }

        [Fact]
        public async Task Address_tags_are_added_read_updated_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // The returned ids follow the order of the added tags: ids[0] is speed and ids[1] is
            // torque.
            var ids = await manager.AddAddressTag(new AddAddressTagArgs
            {
                BoxNo = Box,
                AddressTags = new List<AddressTagResult> { new AddressTagResult { Name = "speed" }, new AddressTagResult { Name = "torque" } }
            });
            Assert.Equal(new[] { "speed", "torque" }, (await manager.GetAddressTagResults(new BoxArgs(Box))).Select(a => a.Name));

            // Renames speed to rpm by its id while leaving torque unchanged.
            await manager.UpdateAddressTag(new UpdateAddressTagArgs
            {
                BoxNo = Box,
                UpdateAddressTags = new List<AddressTagResult> { new AddressTagResult { Id = ids[0], Name = "rpm" } }
            });
            Assert.Equal("rpm", (await manager.GetSingleAddressTagResult(new GetSingleAddressTagArgs { BoxNo = Box, Id = ids[0] })).Name);

            // Removing torque by its id leaves only the renamed tag.
            await manager.RemoveAddressTag(new RemoveAddressTagArgs { BoxNo = Box, Ids = new List<long> { ids[1] } });
            Assert.Equal(new[] { "rpm" }, (await manager.GetAddressTagResults(new BoxArgs(Box))).Select(a => a.Name));
        }

        [Fact]
        public async Task Device_tags_are_added_read_updated_synced_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            var uids = await manager.AddDeviceTag(new AddDeviceTagArgs
            {
                BoxNo = Box,
                AddDeviceTagDtos = new List<DeviceTagResult> { new DeviceTagResult { Name = "motor" } }
            });
            Assert.Equal(new[] { "motor" }, (await manager.GetDeviceTagResults(new BoxArgs(Box))).Select(d => d.Name));

            await manager.UpdateDeviceTag(new UpdateDeviceTagArgs
            {
                BoxNo = Box,
                UpdateDeviceTagDtos = new List<DeviceTagResult> { new DeviceTagResult { Uid = uids[0], Name = "pump" } }
            });
            // The uid survives the rename, so the update changes the tag in place instead of
            // adding a new one.
            Assert.Equal(uids[0], Assert.Single(await manager.GetDeviceTagResults(new BoxArgs(Box)), d => d.Name == "pump").Uid);

            await manager.SyncDeviceTag(new BoxArgs(Box));
            await manager.RemoveDeviceTag(new RemoveDeviceTagArgs { BoxNo = Box, Uids = uids });
            Assert.Empty(await manager.GetDeviceTagResults(new BoxArgs(Box)));
        }

        [Fact]
        public async Task A_coded_400_becomes_a_BoxException_with_the_codes_description()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // startup already exists on this box, so the add is refused with a code whose
            // ToDescription text becomes the message, and BoxNo names the box.
            var e = await Assert.ThrowsAsync<BoxException>(() =>
                manager.AddMacroScript(new AddMacroScriptArgs { BoxNo = Box, Name = "startup", Script = "SET M2 1" }));

            Assert.Equal((Box, ErrorCode.BoxMacroScriptNameHasExists.ToDescription()), (e.BoxNo, e.Message));
        }

        [Fact]
        public async Task DeviceTagNotFound_on_add_reads_as_box_without_device_tags_and_stays_as_is_on_update()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // For box 300000003 the add fails with a message that reads as the box not supporting
            // device tags.
            var add = await Assert.ThrowsAsync<BoxException>(() => manager.AddDeviceTag(new AddDeviceTagArgs
            {
                BoxNo = "300000003",
                AddDeviceTagDtos = new List<DeviceTagResult> { new DeviceTagResult { Name = "belt" } }
            }));
            // On update, the missing uid 999 keeps the DeviceTagNotFound description.
            var update = await Assert.ThrowsAsync<BoxException>(() => manager.UpdateDeviceTag(new UpdateDeviceTagArgs
            {
                BoxNo = Box,
                UpdateDeviceTagDtos = new List<DeviceTagResult> { new DeviceTagResult { Uid = 999, Name = "belt" } }
            }));

            Assert.Equal(ErrorCode.BoxNotSupportDeviceTag.ToDescription(), add.Message);
            Assert.Equal(ErrorCode.DeviceTagNotFound.ToDescription(), update.Message);
        }
    }
}
