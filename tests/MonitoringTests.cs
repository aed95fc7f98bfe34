/*
 * Drives the data monitor API of a fresh Cloud for each test. The seed has box 300000001 with
 * groups Press (1001) and Safety (1002) and points 2001–2004, box 300000003 with group Belt (1101)
 * and points 2101 and 2102, and box 300000002, which is offline. The tests add, read, update and
 * remove groups and points, including the V2 calls. They start and stop points by uid, name and
 * group and name, then check the result against the Cloud's own state through Running rather than
 * through the API. They also read values, the refresh time and the cell position, and check the
 * exceptions for duplicate, unknown and offline cases.
 */
using ObbeNia.Contract;

namespace ObbeNia.Tests
{
    public class MonitoringTests
    {
        private const string Box1 = "300000001";
        private const string Box3 = "300000003";
        private const string Offline = "300000002";

        /// <summary>
        /// Lists the uids of every running point on every box in ascending order, so assertions do
        /// not depend on start order. The state is read while holding the lock on cloud.State, the
        /// same object that is locked when reading it.
        /// </summary>
        private static long[] Running(Cloud cloud)
        {
            lock (cloud.State)
            {
                return cloud.State.Dmons.Where(d => d.Running).Select(d => d.Uid).OrderBy(u => u).ToArray();
            }
        }

        /// <summary>
        /// Builds a valid Box1 point in the given group; tests adjust single fields of it. DeadZone
        /// 0.5 fits within FracDigits 1, and the tests below show that 0.25 with one fractional
        /// digit is rejected.
        /// </summary>
        private static AddDataMonitorDefinitionArgs NewPoint(string name, long groupUid) => new AddDataMonitorDefinitionArgs
        {
            BoxNo = Box1, DMonGroupUid = groupUid, Name = name, Desc = "oil", DataType = DataType.Float, MainAddress = "300",
            RegId = 3, RegWidth = 32, DeviceId = 1, IntDigits = 3, FracDigits = 1, DeadZone = 0.5m, Unit = "C"
        };

        [Fact]
        public async Task Monitor_groups_are_listed_added_renamed_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            var groups = await manager.GetDataMonitorGroups(new GetDMonitorGroupsArgs { BoxNo = Box1 });
            // Groups are listed in uid order, Press (1001) before Safety (1002).
            Assert.Equal(new[] { "Press", "Safety" }, groups.Select(g => g.GroupName));
            var pressure = groups[0].DataMonitorDefinitions[0];
            // MainAddress reads back as a number, while the add and update arguments pass it as a
            // string.
            Assert.Equal(("Pressure", DataType.Float, 100, "bar"), (pressure.Name, pressure.DataType, pressure.MainAddress, pressure.Unit));

            var uid = await manager.AddDataMonitorGroup(new AddDataMonitorGroupArgs { BoxNo = Box1, Name = "Oven" });
            await manager.UpdateDataMonitorGroup(new UpdateDataMonitorGroupArgs { BoxNo = Box1, Uid = uid, Name = "Kiln" });
            Assert.Equal("Kiln", (await manager.GetDataMonitorGroup(new GetDMonitorGroupArgs { BoxNo = Box1, Uid = uid })).GroupName);
            var press = await manager.GetDataMonitorGroup(new GetDMonitorGroupArgs { BoxNo = Box1, Uid = 1001 });
            // Press holds three points, with main addresses 100, 102 and 104.
            Assert.Equal(new[] { 100, 102, 104 }, press.DataMonitorDefinitions.Select(d => d.MainAddress));

            await manager.RemoveDataMonitorGroup(new RemoveDataMonitorGroupArgs { BoxNo = Box1, GroupUid = uid });
            groups = await manager.GetDataMonitorGroups(new GetDMonitorGroupsArgs { BoxNo = Box1 });
            Assert.DoesNotContain(groups, g => g.Uid == uid);
        }

        [Fact]
        public async Task Monitor_points_are_added_read_updated_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            var tooFine = NewPoint("OilTemp", 1001);
            tooFine.DeadZone = 0.25m;
            // A dead zone of 0.25 needs two fractional digits but the point has one, so the add
            // fails. xUnit's ThrowsAsync<Exception> requires exactly that type, not a subclass.
            await Assert.ThrowsAsync<Exception>(() => manager.AddDataMonitorPoint(tooFine));

            var uid = await manager.AddDataMonitorPoint(NewPoint("OilTemp", 1001));
            var def = await manager.GetDataMonitorDefiniton(new GetDataMonitorDefArgs { BoxNo = Box1, Uid = uid });
            Assert.Equal(("OilTemp", 300, 1001L, 1), (def.Name, def.MainAddress, def.DMonGroupUid, def.FractionalDigits));

            // The update moves the point to group 1002 and raises FracDigits to 2, which lets the
            // same 0.25 dead zone through.
            await manager.UpdateDataMonitorPoint(new UpdateDataMonitorDefinitionArgs
            {
                BoxNo = Box1, DMonUid = uid, DMonGroupUid = 1002, Name = "OilTemp2", MainAddress = "302", DataType = DataType.Float,
                RegId = 3, RegWidth = 32, DeviceId = 1, IntDigits = 3, FracDigits = 2, DeadZone = 0.25m
            });
            def = await manager.GetDataMonitorDefiniton(new GetDataMonitorDefArgs { BoxNo = Box1, Uid = uid });
            Assert.Equal(("OilTemp2", 302, 1002L, 2), (def.Name, def.MainAddress, def.DMonGroupUid, def.FractionalDigits));

            await manager.RemoveDataMonitorPoint(new RemoveDataMonitorDefinitionArgs { BoxNo = Box1, Uid = uid });
            // The point was moved to Safety before removal, so Safety is the group checked.
            var safety = await manager.GetDataMonitorGroup(new GetDMonitorGroupArgs { BoxNo = Box1, Uid = 1002 });
            Assert.DoesNotContain(safety.DataMonitorDefinitions, d => d.Uid == uid);
        }

        [Fact]
        public async Task Monitor_points_V2_are_added_read_updated_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // The uids come back in the order of AddDmons; Jam is given no TagName.
            var uids = await manager.AddDataMonitorPointV2(new AddDmonsArgsV2
            {
                BoxNo = Box3,
                AddDmons = new[] { new DmonItemDtoV2 { Name = "Load", GroupId = 1101, TagName = "LT-7" }, new DmonItemDtoV2 { Name = "Jam", GroupId = 1101 } }
            });
            await manager.UpdateDataMonitorPointV2(new UpdateDmonArgsV2
            {
                BoxNo = Box3, UpdateDmonList = new[] { new DmonItemDtoV2 { Id = uids[1], Name = "Blocked", GroupId = 1101 } }
            });

            var some = await manager.GetSomeDmonsV2(new GetSomeDmonItemsArgsV2 { BoxNo = Box3, Ids = uids });
            Assert.Equal(new[] { "Load", "Blocked" }, some.Select(d => d.Name));
            // A TagName given at add time reads back as the DeviceTagMapper name.
            Assert.Equal("LT-7", some[0].DeviceTagMapper.Name);
            var belt = Assert.Single(await manager.GetDmonGroupDmonsV2(new BoxArgs(Box3)));
            // Added points follow the seeded BeltSpeed and Counter in the Belt group.
            Assert.Equal(new[] { "BeltSpeed", "Counter", "Load", "Blocked" }, belt.Items.Select(i => i.Name));
            Assert.All(belt.Items, i => Assert.Equal(("Belt", 1101L), (i.GroupName, i.GroupId)));
            // The seeded point 2101 reports data source id 1.
            Assert.Equal(1, await manager.GetDmonDataSouceId(new GetDmonDataSourceIdArgs { BoxNo = Box3, DmonId = 2101 }));

            await manager.RemoveDataMonitorPointV2(new RemoveDataMonDefArgsV2 { BoxNo = Box3, Ids = uids });
            belt = Assert.Single(await manager.GetDmonGroupDmonsV2(new BoxArgs(Box3)));
            Assert.Equal(new[] { "BeltSpeed", "Counter" }, belt.Items.Select(i => i.Name));
        }

        [Fact]
        public async Task Groups_points_and_whole_boxes_are_started_and_stopped_by_uid()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();

            // Starting group 1001 starts its three points, 2001–2003.
            await manager.StartDataMonitorGroup(new DataMonitorGroupArgs { BoxNo = Box1, DataMonitorGroupUid = 1001 });
            Assert.Equal(new long[] { 2001, 2002, 2003 }, Running(cloud));
            await manager.StopDataMonitorGroup(new DataMonitorGroupArgs { BoxNo = Box1, DataMonitorGroupUid = 1001 });
            await manager.StartDataMonitorGroups(new DataMonitorGroupsArgs { BoxNo = Box1, DataMonitorGroupList = new long[] { 1001, 1002 } });
            Assert.Equal(new long[] { 2001, 2002, 2003, 2004 }, Running(cloud));
            // Stopping 1001 leaves the Safety point 2004 running.
            await manager.StopDataMonitorGroups(new DataMonitorGroupsArgs { BoxNo = Box1, DataMonitorGroupList = new long[] { 1001 } });
            Assert.Equal(new long[] { 2004 }, Running(cloud));
            // The Only form starts the listed groups and stops every other point on the box, so
            // 2004 stops.
            await manager.StartSpecifiedDataMonitorGroupOnly(new DataMonitorGroupsArgs { BoxNo = Box1, DataMonitorGroupList = new long[] { 1001 } });
            Assert.Equal(new long[] { 2001, 2002, 2003 }, Running(cloud));

            await manager.StopAllDataMonitorPointsOnBox(new BoxArgs(Box1));
            Assert.Empty(Running(cloud));
            // Running covers all boxes, so after Box1 is stopped only the two Box3 points show.
            await manager.StartAllDataMonitorPointsOnBox(new BoxArgs(Box3));
            Assert.Equal(new long[] { 2101, 2102 }, Running(cloud));
            await manager.StopDataMonitorPoint(new DataMonitorPointArgs { BoxNo = Box3, DataMonitorUid = 2102 });
            await manager.StartDataMonitorPoint(new DataMonitorPointArgs { BoxNo = Box1, DataMonitorUid = 2004 });
            // Box3 point 2101 keeps running because each call affects only its own box.
            Assert.Equal(new long[] { 2004, 2101 }, Running(cloud));
            await manager.StartDataMonitorPoints(new DataMonitorPointsArgs { BoxNo = Box1, DataMonitorList = new long[] { 2001, 2002 } });
            await manager.StopDataMonitorPoints(new DataMonitorPointsArgs { BoxNo = Box1, DataMonitorList = new long[] { 2004 } });
            Assert.Equal(new long[] { 2001, 2002, 2101 }, Running(cloud));
            // Only on Box1 stops 2001 and 2002 and starts 2003, while 2101 on Box3 is left
            // running.
            await manager.StartSpecifiedDataMonitorPointsOnly(new DataMonitorPointsArgs { BoxNo = Box1, DataMonitorList = new long[] { 2003 } });
            Assert.Equal(new long[] { 2003, 2101 }, Running(cloud));
        }

        [Fact]
        public async Task Points_are_started_and_stopped_by_name_and_by_grouped_name()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();

            await manager.StartDmonItemsByNames(new StartDmonItemByNamesArgs { BoxNo = Box1, Names = new[] { "Pressure", "Speed" } });
            Assert.Equal(new long[] { 2001, 2002 }, Running(cloud));
            await manager.StopDmonItemsByNames(new StopDmonItemByNamesArgs { BoxNo = Box1, Names = new[] { "Speed" } });
            // Starts Mode and Flags and stops the rest of the box, so Pressure (2001), left
            // running after Speed was stopped, goes down.
            await manager.StartSpecificDataMonitorPointsByNameOnly(new DataMonitorPointsByNameArgs { BoxNo = Box1, DataMonitorList = new[] { "Mode", "Flags" } });
            Assert.Equal(new long[] { 2003, 2004 }, Running(cloud));
            await manager.StopDataMonitorPointsByName(new DataMonitorPointsByNameArgs { BoxNo = Box1, DataMonitorList = new[] { "Mode" } });
            Assert.Equal(new long[] { 2004 }, Running(cloud));

            // Each tuple holds a point name and a group name; these two start 2001 and 2004.
            await manager.StartDataMonitorPointsByGroupedName(new DataMonitorPointsByGroupedNameArgs
            {
                BoxNo = Box1, DataMonitorList = new[] { Tuple.Create("Pressure", "Press"), Tuple.Create("Pressure", "Safety") }
            });
            Assert.Equal(new long[] { 2001, 2004 }, Running(cloud));
            await manager.StopDataMonitorPointsByGroupedName(new DataMonitorPointsByGroupedNameArgs
            {
                BoxNo = Box1, DataMonitorList = new[] { Tuple.Create("Flags", "Safety") }
            });
            // After Flags is stopped in Safety, the Only form leaves just Speed in Press (2002)
            // running.
            await manager.StartSpecificDataMonitorPointsByGroupedNameOnly(new DataMonitorPointsByGroupedNameArgs
            {
                BoxNo = Box1, DataMonitorList = new[] { Tuple.Create("Speed", "Press") }
            });
            Assert.Equal(new long[] { 2002 }, Running(cloud));
        }

        [Fact]
        public async Task ForceSyncData_sends_the_running_points_values_again()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            IList<DataMonitorValueChangedArgs> pushed = null;
            // The handler keeps only the latest batch pushed.
            manager.DataMonitorValueChanged += (s, e) => pushed = e;
            await manager.StartDataMonitorGroup(new DataMonitorGroupArgs { BoxNo = Box3, DataMonitorGroupUid = 1101 });

            // ForceSyncData pushes the current values of the running Belt points again, even
            // though they have not changed.
            await manager.ForceSyncData(new BoxArgs(Box3));

            // The push arrives through the event rather than as the call's result, so the test
            // waits until it is seen.
            await Cloud.Until(() => pushed != null);
            Assert.Equal(new[] { ("BeltSpeed", "120", Box3), ("Counter", "42", Box3) },
                pushed.Select(p => (p.Name, p.Value.ToString(), p.BoxNo)));
        }

        [Fact]
        public async Task GetDMonValue_reads_values_by_ids_and_by_names_with_the_box_number()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // By ids, each value comes back with its point's name and the box number.
            var byIds = await manager.GetDMonValue(new GetDMonValueArgs { BoxNo = Box3, Ids = new long[] { 2101, 2102 } });
            // By name and group, the value comes back with the point's id, 2002 for Speed in
            // Press.
            var byNames = await manager.GetDMonValue(new GetDMonValueArgs
            {
                BoxNo = Box1, NamesWithGroup = new[] { Tuple.Create("Speed", "Press") }
            });

            Assert.Equal(new[] { ("BeltSpeed", "120", Box3), ("Counter", "42", Box3) }, byIds.Select(v => (v.Name, v.Value, v.BoxNo)));
            Assert.Equal((2002L, "1500", Box1), (byNames[0].Id, byNames[0].Value, byNames[0].BoxNo));
        }

        [Fact]
        public async Task Refresh_time_is_read_and_changed_and_the_cell_position_read()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();

            // Box1 is seeded with a refresh time of 5 and Box3 with 10.
            Assert.Equal(5, await manager.GetRefreshTimeConfig(new BoxArgs(Box1)));
            await manager.UpdateRefreshTimeConfig(new UpdateRefreshTimeArgs { BoxNo = Box1, IntervalTime = 30 });
            Assert.Equal(30, await manager.GetRefreshTimeConfig(new BoxArgs(Box1)));
            // Changing Box1's refresh time leaves Box3 at its own 10.
            Assert.Equal(10, await manager.GetRefreshTimeConfig(new BoxArgs(Box3)));

            var cell = await manager.GetPositionInfo(new BoxArgs(Box1));
            // The cell position carries the cell id, MCC, MNC and LAC.
            Assert.Equal((41021L, 460, 0, 6180), (cell.CellId, cell.Mcc, cell.Mnc, cell.Lac));
        }

        [Fact]
        public async Task Adding_a_point_under_a_name_the_box_has_throws_BoxMonitorPointException()
        {
            await using var cloud = await Cloud.StartAsync();

            // Speed already exists in group Press, and adding it to group 1002 still fails, so
            // point names must be unique across the whole box.
            var e = await Assert.ThrowsAsync<BoxMonitorPointException>(() => cloud.Manager().AddDataMonitorPoint(NewPoint("Speed", 1002)));
            Assert.Equal("Monitor name already exists.", e.Message);
        }

        [Fact]
        public async Task Removing_an_unknown_point_throws_BoxMonitorPointException()
        {
            await using var cloud = await Cloud.StartAsync();

            // Uid 999 is not a seeded point, so removal raises instead of doing nothing.
            var e = await Assert.ThrowsAsync<BoxMonitorPointException>(() =>
                cloud.Manager().RemoveDataMonitorPoint(new RemoveDataMonitorDefinitionArgs { BoxNo = Box1, Uid = 999 }));
            Assert.Equal("data monitor not found", e.Message);
        }

        [Fact]
        public async Task Monitor_calls_on_an_offline_box_throw_BoxException()
        {
            await using var cloud = await Cloud.StartAsync();

            var manager = cloud.Manager();

            // All three calls target the offline box, and each fails with BoxException before any
            // monitor data is read.
            var e = await Assert.ThrowsAsync<BoxException>(() => manager.GetDataMonitorGroups(new GetDMonitorGroupsArgs { BoxNo = Offline }));
            var grouped = await Assert.ThrowsAsync<BoxException>(() => manager.GetDmonGroupDmonsV2(new BoxArgs(Offline)));
            var byName = await Assert.ThrowsAsync<BoxException>(() => manager.GetDMonValue(new GetDMonValueArgs
            {
                BoxNo = Offline, NamesWithGroup = new[] { Tuple.Create("Speed", "Press") }
            }));

            Assert.Equal("Box is offine", e.Message);
            // The V2 group listing and the by-name value read report a different message from
            // GetDataMonitorGroups.
            Assert.Equal(new[] { "FBox离线", "FBox离线" }, new[] { grouped.Message, byName.Message });
        }
    }
}
