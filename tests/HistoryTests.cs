/*
 * Exercises the history API of a manager from a freshly started Cloud against seeded box
 * 300000001. It covers history definitions through both the plain and the V2 calls, sample queries
 * by definition id, by name and by ids, and a written monitor value being recorded. It also covers
 * history items with their channels, row, channel and CSV views of channel samples, and the errors
 * raised for bad definitions. Each test starts and disposes its own Cloud with await using, so the
 * changes one test makes to the seed are never seen by another. Expected times come from At, so
 * they match the seeded sample times exactly.
 */
using ObbeNia.Contract;
using ObbeNia.Contract.Entity;

namespace ObbeNia.Tests
{
    public class HistoryTests
    {
        // Box 300000001 (id 101) is seeded with definitions temperature (5001) and pressure (5002,
        // with a control part) and item "press" with channels speed (6101) and force (6102); the
        // samples are one minute apart from T0.
        private const string Box = "300000001";
        /// <summary>
        /// Unix time in milliseconds; seeded samples sit at whole minutes after it.
        /// </summary>
        private const long T0 = 1700000000000;

        /// <summary>
        /// Converts a minute offset into the UTC DateTime of that sample, e.g. At(2) is T0 + 120000
        /// ms. The 60000L makes the product a long before it is added to T0.
        /// </summary>
        private static DateTime At(int minute)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(T0 + minute * 60000L).UtcDateTime;
        }

        [Fact]
        public async Task History_definitions_are_listed_added_updated_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            var seeded = await manager.GetHistoryItemDefinitions(new BoxArgs(Box));
            Assert.Equal(DataType.Float, seeded.Single(d => d.Name == "temperature").DataType);
            var pressure = seeded.Single(d => d.Name == "pressure");
            Assert.True(pressure.IsControl);
            // The seeded control part of pressure uses main address "M", which the added flow
            // definition below also uses.
            Assert.Equal("M", pressure.HDataControl.MainAddress);

            // No Control is given here, so the definition reads back with a null HDataControl at
            // the end of the test.
            var plainId = await manager.AddHistoryDefinition(new AddHDataDefinitionArgs
            {
                BoxNo = Box, Name = "humidity", RecordingPeriod = 30, DataType = DataType.Short, MainAddress = "D", SubAddress = 40
            });
            // Control definitions carry their control part inline; the Statue value set here reads
            // back through HDataControl.Status.
            var controlId = await manager.AddHistoryDefinition(new AddHDataDefinitionArgs
            {
                BoxNo = Box, Name = "flow", DataType = DataType.Float, MainAddress = "D", IsControl = true,
                Control = new HDataControlArgs { MainAddress = "M", SubAddress = 7, Statue = 1 }
            });
            // The update rewrites the definition found by Uid: Desc reads back as Description, and
            // RecordingPeriod changes from 30 to 120.
            await manager.UpdateHistoryDefinition(new UpdateHDataDefinitionArgs
            {
                BoxNo = Box, Uid = plainId, Name = "humidity", Desc = "room", RecordingPeriod = 120, DataType = DataType.Short, MainAddress = "D"
            });
            // Removes the seeded temperature definition, so only pressure is left of the seed.
            await manager.RemoveHistroyDefinition(new RemoveHistoryDefinitionArgs { BoxNo = Box, Uid = 5001 });

            var now = await manager.GetHistoryItemDefinitions(new BoxArgs(Box));
            // Surviving seeded definitions come first, followed by the added ones in the order
            // they were added.
            Assert.Equal(new[] { "pressure", "humidity", "flow" }, now.Select(d => d.Name));
            var humidity = now.Single(d => d.Uid == plainId);
            Assert.Equal(120, humidity.RecordingPeriod);
            Assert.Equal("room", humidity.Description);
            Assert.Null(humidity.HDataControl);
            var flow = now.Single(d => d.Uid == controlId);
            Assert.Equal(7, flow.HDataControl.SubAddress);
            Assert.Equal(1, flow.HDataControl.Status);
        }

        [Fact]
        public async Task GetHistoryDataList_answers_a_definitions_samples_in_range_up_to_the_limit()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // The range starts at minute 1, so the minute-0 sample is excluded. MaxCount 2 keeps
            // the two earliest samples in range, at minutes 1 and 2.
            var data = await manager.GetHistoryDataList(new GetHDataArgs
            {
                Uid = 5001, DataType = DataType.Float, StartTime = At(1), EndTime = At(10), MaxCount = 2
            });

            // TimeJsEpoch is in Unix milliseconds: T0 + 60000 is At(1) and T0 + 120000 is At(2).
            Assert.Equal(new[] { T0 + 60000, T0 + 120000 }, data.Select(d => d.TimeJsEpoch));
            Assert.Equal(new[] { "21", "21.5" }, data.Select(d => d.Value));
        }

        [Fact]
        public async Task V2_definitions_are_listed_added_updated_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // The V2 listing sees the same seeded definitions as the plain listing.
            Assert.Equal(new[] { "temperature", "pressure" }, (await manager.GetHdataDefinitionsV2(new BoxArgs(Box))).Select(d => d.Name));
            // The returned ids follow the order of AddHdatas: ids[0] is humidity and ids[1] is
            // flow.
            var ids = await manager.AddHdataDefinitionV2(new AddHdataDefArgsV2
            {
                BoxNo = Box, AddHdatas = new[] { new HdataDefinitionDtoV2 { Name = "humidity" }, new HdataDefinitionDtoV2 { Name = "flow" } }
            });
            await manager.UpdateHdataDefinitionV2(new UpdateHdataDefArgsV2
            {
                BoxNo = Box, UpdateHdatas = new[] { new HdataDefinitionDtoV2 { Id = ids[0], Name = "moisture" } }
            });
            // One removal call can mix a seeded id (pressure, 5002) with a newly added one (flow).
            await manager.RemoveHdataDefinitionV2(new RemoveHdataArgsV2 { BoxNo = Box, Ids = new[] { 5002L, ids[1] } });

            // Both added ids are asked for, but flow is already gone, so only moisture comes back;
            // removed ids are skipped rather than raising.
            var some = await manager.GetSomeHdataDefinitionV2(new GetSomeHdataArgsV2 { BoxNo = Box, Ids = ids });
            Assert.Equal(new[] { "moisture" }, some.Select(d => d.Name));
            Assert.Equal(new[] { "temperature", "moisture" }, (await manager.GetHdataDefinitionsV2(new BoxArgs(Box))).Select(d => d.Name));
        }

        [Fact]
        public async Task GetHistoryData_by_name_and_GetHistoryData2_by_ids_answer_samples_in_range_up_to_the_limit()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // Same range and limit as the GetHistoryDataList test, addressed by box and name
            // instead of definition id, so the same two samples are expected.
            var byName = await manager.GetHistoryData(new HistoryDataQuery
            {
                BoxNo = Box, Name = "temperature", BeginTime = At(1), EndTime = At(10), Limit = 2
            });
            // Ids can mix a definition id (pressure 5002) with a channel id (speed 6101). The
            // range At(0)..At(1) yields two samples for each, so both ends of the range are
            // included.
            var byIds = await manager.GetHistoryData2(new HistoryDataQuery2
            {
                BoxNo = Box, Ids = new[] { 5002L, 6101L }, BeginTime = At(0), EndTime = At(1), Limit = 10
            });

            Assert.Equal(new[] { "21", "21.5" }, byName.Select(d => d.Value));
            Assert.Equal(new[] { At(1), At(2) }, byName.Select(d => d.Timestamp));
            // Results are grouped by id in the order of Ids, and each sample carries the name of
            // its definition or channel.
            Assert.Equal(new[] { "pressure 180", "pressure 182", "speed 12", "speed 14" }, byIds.Select(d => d.Name + " " + d.Value));
        }

        [Fact]
        public async Task A_written_value_is_recorded_by_the_channel_that_records_the_point()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            // The window from one second before the write to one second after the query brackets
            // the new sample, while the seeded samples around T0 fall outside it.
            var before = DateTime.UtcNow.AddSeconds(-1);

            // Point 2002 is the point that channel speed (6101) records, so the written value
            // shows up under that channel.
            await manager.WriteValue(new DataMonitorWriteValueArgs { BoxNo = Box, DataMonitorUid = 2002, Value = "1600" });

            var recorded = await manager.GetHistoryData2(new HistoryDataQuery2
            {
                BoxNo = Box, Ids = new[] { 6101L }, BeginTime = before, EndTime = DateTime.UtcNow.AddSeconds(1), Limit = 10
            });
            // Assert.Single also proves the write produced exactly one recorded sample.
            Assert.Equal("speed 1600", Assert.Single(recorded).Name + " " + recorded[0].Value);
        }

        [Fact]
        public async Task History_items_are_listed_added_updated_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            // The box is seeded with exactly one item, press, whose channels are speed then force.
            Assert.Equal(new[] { "speed", "force" }, Assert.Single(await manager.GetHdataItems(new BoxArgs(Box))).Channels.Select(c => c.Name));

            // The channel is given an empty DeviceTagMapper; it reads back named after its
            // TagName.
            var ids = await manager.AddHdataItems(new AddHdataItemArgs
            {
                BoxNo = Box,
                HdataItems = new[]
                {
                    new HdataItem { Name = "oven", Channels = new[] { new HdataChannel { Name = "heat", TagName = "temperature", DeviceTagMapper = new DeviceTagMapper() } } }
                }
            });
            var oven = Assert.Single(await manager.GetSomeHdataItems(new GetSomeHdataItemArgs { BoxNo = Box, Ids = ids }));
            Assert.Equal("temperature", oven.Channels[0].DeviceTagMapper.Name);
            // The fetched item is edited in place and sent back: it is renamed, and a new channel
            // without an Id is appended.
            oven.Name = "kiln";
            oven.Channels.Add(new HdataChannel { Name = "fan", TagName = "fan" });
            await manager.UpdateHdataItems(new UpdateHdataItemArgs { BoxNo = Box, HdataItems = new[] { oven } });
            // Items are removed by name, not by id.
            await manager.RemoveHdataItem(new RemoveHdataItemArgs { BoxNo = Box, Names = new[] { "press" } });

            var kiln = Assert.Single(await manager.GetHdataItems(new BoxArgs(Box)));
            // The rename keeps the item's id.
            Assert.Equal(ids[0], kiln.Id);
            Assert.Equal("kiln", kiln.Name);
            Assert.Equal(new[] { "heat", "fan" }, kiln.Channels.Select(c => c.Name));
            // The existing channel keeps its Id through the update.
            Assert.Equal(oven.Channels[0].Id, kiln.Channels[0].Id);
            // Neither the old name of the renamed item nor the removed item can be found any more,
            // so the lookup is empty.
            Assert.Empty(await manager.GetSomeHdataItems(new GetSomeHdataItemArgs { BoxNo = Box, Names = new[] { "oven", "press" } }));
        }

        [Fact]
        public async Task History_data_by_row_by_channel_and_as_CSV_holds_the_channels_samples_in_range()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            // The channels are requested as force then speed, and that order sets the column and
            // channel order of the results below.
            var args = new GetHistoryDataArgs
            {
                BoxNo = Box, HdataItemName = "press", HdataChannelNames = new[] { "force", "speed" }, StartTime = At(0), EndTime = At(2), Limit = 10
            };

            var byRow = await manager.GetByRowHistoryData(args);
            // Limit is changed on the same args object after the row query, so only the channel
            // query sees 2.
            args.Limit = 2;
            var byChannel = await manager.GetByChannelHistoryData(args);
            using var csv = new StreamReader(await manager.ExportHistoryDataCsv(new ExportHistoryDataCsvArgs
            {
                BoxNo = Box, HdataItemName = "press", HdataChannelNames = new[] { "speed", "force" }, StartTime = At(0), EndTime = At(1)
            }));

            // One row per timestamp in minutes 0..2. Each row holds the time in Unix milliseconds,
            // then force, then speed.
            Assert.Equal(3, byRow.Rows.Count);
            // Force has no sample at minute 1, so its cell is null rather than the row being
            // dropped.
            Assert.Equal(new object[] { T0 + 60000, null, "14" }, byRow.Rows[1]);
            Assert.Equal(new object[] { T0 + 120000, "305", "13" }, byRow.Rows[2]);
            // Channels come back in requested order: force (6102) then speed (6101).
            Assert.Equal(new[] { 6102L, 6101L }, byChannel.Channels.Select(c => c.Id));
            Assert.Equal(new[] { "force", "speed" }, byChannel.Channels.Select(c => c.Name));
            // Limit 2 applies to each channel separately: force keeps 300 (minute 0) and 305
            // (minute 2), with no minute-1 sample to count.
            Assert.Equal(new object[] { "300", "305" }, byChannel.Channels[0].Data.Select(d => d.Value));
            // Speed keeps minutes 0 and 1 under the same limit, and its minute-2 sample is cut.
            Assert.Equal(new[] { At(0), At(1) }, byChannel.Channels[1].Data.Select(d => d.Timestamp));
            // CSV times are written in local time, so the expected text is built through the local
            // zone and holds on any machine.
            var local = new Func<int, string>(m => TimeZoneInfo.ConvertTime(At(m), TimeZoneInfo.Local).ToString("yyyy-MM-dd HH:mm:ss"));
            // CSV columns follow this export's order, speed then force. The missing force value at
            // minute 1 leaves an empty last field. Lines end in CRLF, and RemoveEmptyEntries drops
            // the empty entry after the final one.
            Assert.Equal(new[] { "time,speed,force", local(0) + ",12,300", local(1) + ",14," },
                (await csv.ReadToEndAsync()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public async Task Adding_a_definition_whose_name_exists_throws_HistoryItemException()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // Temperature is a seeded name, so adding it again fails before anything is stored.
            var e = await Assert.ThrowsAsync<HistoryItemException>(() => manager.AddHistoryDefinition(new AddHDataDefinitionArgs
            {
                BoxNo = Box, Name = "temperature", MainAddress = "D"
            }));

            Assert.Equal("History item name is exists", e.Message);
        }

        [Fact]
        public async Task Adding_a_control_definition_without_its_control_part_throws_HistoryItemException()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // IsControl is set without a Control part, which the add rejects.
            var e = await Assert.ThrowsAsync<HistoryItemException>(() => manager.AddHistoryDefinition(new AddHDataDefinitionArgs
            {
                BoxNo = Box, Name = "flow", MainAddress = "D", IsControl = true
            }));

            // The exception names the box the call was made for.
            Assert.Equal(Box, e.BoxNo);
            // The failed add stored nothing.
            Assert.DoesNotContain("flow", (await manager.GetHistoryItemDefinitions(new BoxArgs(Box))).Select(d => d.Name));
        }
    }
}
