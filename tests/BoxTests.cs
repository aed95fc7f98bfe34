/*
 * Checks the box calls of the client manager against the seeded cloud: box groups, registering,
 * renaming, moving and unregistering boxes, owner change, type, location, state log, cached and
 * pushed connection state, box settings, and the exceptions for duplicate names, unknown numbers,
 * wrong passwords and offline boxes. The seed holds boxes 300000001 to 300000003 in groups
 * Workshop (uid 1) and Warehouse (uid 2), with 300000002 offline. Box 300000004 exists but is not
 * the user's until a test registers it. Each test starts its own cloud and reads back its own
 * changes through the manager. A few tests use the cloud's Control call or its State to act as the
 * box or read what the box received.
 */
using System.Collections.Concurrent;
using ObbeNia.Contract;

namespace ObbeNia.Tests
{
    public class BoxTests
    {
        [Fact]
        public async Task GetBoxGroups_and_GetBoxGroup_list_the_seeded_groups_and_their_boxes()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            var groups = await manager.GetBoxGroups();
            var warehouse = await manager.GetBoxGroup(new GetBoxGroupArgs { Uid = 2 });

            // Groups come back in seed order, and inside a group the boxes keep theirs; the second
            // Workshop box is the offline one.
            Assert.Equal(new[] { "Workshop", "Warehouse" }, groups.Select(g => g.Name));
            Assert.Equal(new[] { "300000001", "300000002" }, groups[0].Boxes.Select(b => b.BoxNo));
            Assert.Equal(BoxConnectionState.Offline, groups[0].Boxes[1].ConnectionState);
            Assert.Equal("Warehouse", warehouse.Name);
            // Warehouse holds a single box, the one aliased Conveyor.
            Assert.Equal("Conveyor", Assert.Single(warehouse.Boxes).Alias);
        }

        [Fact]
        public async Task A_box_group_is_added_renamed_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // AddBoxGroup answers the new uid, which the rename and removal below use.
            var id = await manager.AddBoxGroup(new AddBoxGroupArgs { Name = "Lab" });
            Assert.Contains(await manager.GetBoxGroups(), g => g.Uid == id && g.Name == "Lab");

            await manager.UpdateBoxGroup(new UpdateBoxGroupArgs { Uid = id, Name = "Test lab" });
            Assert.Equal("Test lab", (await manager.GetBoxGroup(new GetBoxGroupArgs { Uid = id })).Name);

            await manager.RemoveBoxGroup(new RemoveBoxGroupArgs { Uid = id });
            Assert.DoesNotContain(await manager.GetBoxGroups(), g => g.Uid == id);
        }

        [Fact]
        public async Task ChangeBoxGroup_moves_a_box_to_another_group()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // 300000002 leaves Workshop, so Workshop keeps only 300000001 and Warehouse gains the
            // moved box.
            await manager.ChangeBoxGroup(new ChangeBoxGroupArgs { BoxNo = "300000002", GroupId = 2 });

            var groups = await manager.GetBoxGroups();
            Assert.Equal(new[] { "300000001" }, groups.Single(g => g.Uid == 1).Boxes.Select(b => b.BoxNo));
            Assert.Contains(groups.Single(g => g.Uid == 2).Boxes, b => b.BoxNo == "300000002");
        }

        [Fact]
        public async Task GetBoxs_lists_the_registered_boxes()
        {
            await using var cloud = await Cloud.StartAsync();

            var boxes = await cloud.Manager().GetBoxs();

            // All three boxes of the user, in number order; the second one is offline.
            Assert.Equal(new[] { "300000001", "300000002", "300000003" }, boxes.Select(b => b.BoxNo));
            Assert.Equal(new[] { "Press line", "Paint shop", "Conveyor" }, boxes.Select(b => b.Alias));
            Assert.Equal(BoxConnectionState.Offline, boxes[1].ConnectionState);
        }

        [Fact]
        public async Task RegisterBox_makes_the_box_the_users_and_CheckBoxIsBelongs_tells_it()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            // 300000004 is not the user's before registration. The right password is "4444"; the
            // wrong-password test sends "0000" for the same box.
            Assert.False(await manager.CheckBoxIsBelongs(new BoxArgs("300000004")));

            // BoxGroupId is a string here, unlike the numeric group uids elsewhere.
            await manager.RegisterBox(new RegisterBoxArgs { BoxNo = "300000004", Alias = "Lathe", BoxGroupId = "2", BoxPassword = "4444" });

            Assert.True(await manager.CheckBoxIsBelongs(new BoxArgs("300000004")));
            Assert.Contains(await manager.GetBoxs(), b => b.BoxNo == "300000004" && b.Alias == "Lathe");
            Assert.Contains((await manager.GetBoxGroup(new GetBoxGroupArgs { Uid = 2 })).Boxes, b => b.BoxNo == "300000004");
        }

        [Fact]
        public async Task BatchBoxList_registers_every_box_of_the_batch()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            await manager.BatchBoxList(new BatchBoxListArgs
            {
                BatchBoxes = new List<RegisterBoxArgs>
                {
                    new RegisterBoxArgs { BoxNo = "300000004", Alias = "Lathe", BoxGroupId = "1", BoxPassword = "4444" },
                    new RegisterBoxArgs { BoxNo = "300000005", Alias = "Mill", BoxGroupId = "1", BoxPassword = "5555" }
                }
            });

            var workshop = (await manager.GetBoxGroups()).Single(g => g.Uid == 1);
            // Batch-registered boxes are appended to the group after the seeded ones, in the order
            // of the batch.
            Assert.Equal(new[] { "Press line", "Paint shop", "Lathe", "Mill" }, workshop.Boxes.Select(b => b.Alias));
        }

        [Fact]
        public async Task UpdateBox_and_UpdateBoxAlias_rename_boxes()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            await manager.UpdateBox(new UpdateBoxArgs { BoxNo = "300000001", Alias = "Press line 2" });
            // UpdateBoxAlias takes the V2 argument type but renames the same way UpdateBox does;
            // both changes show in one list.
            await manager.UpdateBoxAlias(new UpdateBoxArgsV2 { BoxNo = "300000003", Alias = "Belt" });

            Assert.Equal(new[] { "Press line 2", "Paint shop", "Belt" }, (await manager.GetBoxs()).Select(b => b.Alias));
        }

        [Fact]
        public async Task UnregisterBox_and_UnregisterBoxV2_take_boxes_from_the_user()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            await manager.UnregisterBox(new UnregisterBoxArgs { BoxNo = "300000001" });
            // Either call removes the box, leaving only 300000002 in the list.
            await manager.UnregisterBoxV2(new UnregisterBoxArgs { BoxNo = "300000003" });

            Assert.Equal(new[] { "300000002" }, (await manager.GetBoxs()).Select(b => b.BoxNo));
            Assert.False(await manager.CheckBoxIsBelongs(new BoxArgs("300000001")));
        }

        [Fact]
        public async Task ChangeBoxOwner_hands_the_box_to_another_user()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // After the box is handed to the user named "other", the current user neither owns nor
            // lists it.
            await manager.ChangeBoxOwner(new ChangeBoxOwnerArgsV2 { BoxNo = "300000003", UserName = "other" });

            Assert.False(await manager.CheckBoxIsBelongs(new BoxArgs("300000003")));
            Assert.DoesNotContain(await manager.GetBoxs(), b => b.BoxNo == "300000003");
        }

        [Fact]
        public async Task GetBoxType_answers_the_type_of_a_box()
        {
            await using var cloud = await Cloud.StartAsync();

            // The type is answered for 300000004, a box the user has not registered.
            Assert.Equal(BoxTypes.RK9738, await cloud.Manager().GetBoxType(new BoxArgs("300000004")));
        }

        [Fact]
        public async Task GetBoxLocations_and_GetCellLocation_locate_a_box_and_its_cell()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // Two boxes are asked for but only 300000001 comes back with a location.
            var location = Assert.Single(await manager.GetBoxLocations(new GetLocationArgs { BoxNos = new List<string> { "300000001", "300000003" } }));
            // The cell lookup is expected to give exactly the place stored for 300000001, compared
            // on latitude, longitude and address below.
            var cell = await manager.GetCellLocation(460, 0, 6244, 12345);

            Assert.Equal("300000001", location.BoxNo);
            Assert.Equal("hall A, east gate", location.Address);
            Assert.Equal((location.Latitude, location.Longitude, location.Address), (cell.Latitude, cell.Longitude, cell.Address));

            // A location the box reports replaces the one it had.
            await cloud.Control("300000001", new { @event = "location", latitude = 31.2, longitude = 121.5, radius = 50, address = "Dock 4" });
            var moved = Assert.Single(await manager.GetBoxLocations(new GetLocationArgs { BoxNos = new List<string> { "300000001" } }));
            Assert.Equal((31.2, 121.5, "Dock 4"), (moved.Latitude, moved.Longitude, moved.Address));
        }

        [Fact]
        public async Task RebootBox_and_state_changes_show_in_GetBoxStateLog()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            // The window starts a minute back and ends a minute ahead, so entries stamped close to
            // now fall inside it.
            var start = DateTime.UtcNow.AddMinutes(-1);
            Assert.Empty(await manager.GetBoxStateLog(start, DateTime.UtcNow.AddMinutes(1), 10, "300000001"));

            // Going by the assertion below, the reboot is expected to add the first two entries,
            // Offline then Online, and the reported state the third.
            await manager.RebootBox(new BoxArgs("300000001"));

            await cloud.Control("300000001", new { @event = "state", state = 2 });

            var log = await manager.GetBoxStateLog(start, DateTime.UtcNow.AddMinutes(1), 10, "300000001");
            Assert.Equal(new[] { BoxConnectionState.Offline, BoxConnectionState.Online, BoxConnectionState.Offline }, log.Select(l => l.State));
        }

        [Fact]
        public async Task GetBoxState_reads_the_box_states_that_Start_cached()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();

            // GetBoxState is synchronous: it answers from the states StartedManager's start
            // cached, with no request.
            var states = manager.GetBoxState();

            Assert.Equal(new[] { "300000002" }, states.Where(s => s.State == BoxConnectionState.Offline).Select(s => s.BoxNo));
            // The other two boxes, 300000001 and 300000003, are online.
            Assert.Equal(2, states.Count(s => s.State == BoxConnectionState.Online));
        }

        [Fact]
        public async Task SetDmonAlarmHdataEnabled_changes_what_GetBoxSettingV2_reads()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // Only Hdata is switched off; Dmon is left as it was seeded.
            await manager.SetDmonAlarmHdataEnabled(new SetItemEnabledArgs
            {
                BoxNo = "300000001",
                SetItemEnabledDtos = new List<SetItemEnabledDto> { new SetItemEnabledDto { Type = BoxSettingType.Hdata, Enabled = false } }
            });
            var settings = await manager.GetBoxSettingV2(new GetBoxSettingArgs
            {
                BoxNo = "300000001",
                BoxSettingTypes = new List<BoxSettingType> { BoxSettingType.Dmon, BoxSettingType.Hdata }
            });

            // Settings come back as strings keyed by type, so booleans are compared as "true" and
            // "false".
            Assert.Equal("true", settings[BoxSettingType.Dmon]);
            Assert.Equal("false", settings[BoxSettingType.Hdata]);
        }

        [Fact]
        public async Task SetBoxDeviceConfigurationSource_sets_the_source_of_the_box()
        {
            await using var cloud = await Cloud.StartAsync();

            await cloud.Manager().SetBoxDeviceConfigurationSource(new SetBoxDeviceConfigurationSourceArgs { BoxNo = "300000001", Source = 1 });

            // No manager call reads the source back, so the test reads the cloud's state; its
            // ConfigurationSources dictionary is keyed by 101 here, not by the box number.
            Assert.Equal(1, cloud.State.ConfigurationSources[101]);
        }

        [Fact]
        public async Task After_Start_SyncBoxState_pushes_the_box_state_and_GetBoxDeviceList_lists_the_devices()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            // The handler may run on another thread than the test, hence a concurrent queue.
            var changes = new ConcurrentQueue<BoxConnectionStateChangedEventArgs>();
            manager.BoxConnectionStateChanged += (s, e) => changes.Enqueue(e);

            await manager.SyncBoxState(new BoxArgs("300000001"));
            var devices = await manager.GetBoxDeviceList(new BoxArgs("300000001"));

            // Other boxes' changes can arrive too, so the wait looks for the one box and state the
            // sync should push.
            await Cloud.Until(() => changes.Any(c => c.BoxNo == "300000001" && c.NewState == BoxConnectionState.Online));
            Assert.Equal("PLC1", Assert.Single(devices).DeviceName);
        }

        [Fact]
        public async Task AddBoxGroup_with_a_name_in_use_throws_BoxGroupException()
        {
            await using var cloud = await Cloud.StartAsync();

            // "Warehouse" is a seeded group name, so adding it again throws.
            await Assert.ThrowsAsync<BoxGroupException>(() => cloud.Manager().AddBoxGroup(new AddBoxGroupArgs { Name = "Warehouse" }));
        }

        [Fact]
        public async Task An_unknown_box_number_throws_BoxException()
        {
            await using var cloud = await Cloud.StartAsync();

            var e = await Assert.ThrowsAsync<BoxException>(() => cloud.Manager().UpdateBox(new UpdateBoxArgs { BoxNo = "399999999", Alias = "x" }));
            // The exception carries the unknown box number, not only a message.
            Assert.Equal("399999999", e.BoxNo);
        }

        [Fact]
        public async Task RegisterBox_with_a_wrong_password_throws_BoxException()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            var e = await Assert.ThrowsAsync<BoxException>(() =>
                manager.RegisterBox(new RegisterBoxArgs { BoxNo = "300000004", Alias = "Lathe", BoxGroupId = "1", BoxPassword = "0000" }));
            // The message text is compared exactly, and the failed registration leaves the box
            // unowned.
            Assert.Equal("Wrong box password.", e.Message);
            Assert.False(await manager.CheckBoxIsBelongs(new BoxArgs("300000004")));
        }

        [Fact]
        public async Task A_400_with_an_error_code_throws_BoxException_with_the_codes_description()
        {
            await using var cloud = await Cloud.StartAsync();

            // 300000002 is the offline box, so the settings read is answered with a coded 400 that
            // becomes a BoxException.
            var e = await Assert.ThrowsAsync<BoxException>(() => cloud.Manager().GetBoxSettingV2(new GetBoxSettingArgs
            {
                BoxNo = "300000002",
                BoxSettingTypes = new List<BoxSettingType> { BoxSettingType.Dmon }
            }));
            Assert.Equal(ErrorCode.BoxOffLine.ToDescription(), e.Message);
        }
    }
}
