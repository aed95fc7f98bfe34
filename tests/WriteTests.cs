/*
 * Checks the write calls of FBoxClientManager against a Cloud instance by reading values back
 * through GetDMonValue. It covers single writes by uid and by name, a one-bit write, multi-point
 * and multi-box batches with their logs and retries, and control groups. It also checks which
 * exception each failure becomes. Box3 names a second box and Offline a box whose writes are
 * logged as BoxOffLine. Uids such as 2001 to 2004 and 2101 refer to points the cloud already
 * defines, read-only ones included.
 */
using ObbeNia.Contract;

namespace ObbeNia.Tests
{
    public class WriteTests
    {
        private const string Box1 = "300000001";
        private const string Box3 = "300000003";
        private const string Offline = "300000002";

        /// <summary>
        /// Reads one point by uid and returns its value as text; indexing [0] throws if the answer
        /// holds no entry.
        /// </summary>
        private static async Task<string> Value(FBoxClientManager manager, string boxNo, long uid)
        {
            return (await manager.GetDMonValue(new GetDMonValueArgs { BoxNo = boxNo, Ids = new[] { uid } }))[0].Value;
        }

        [Fact]
        public async Task Written_values_are_read_back_by_GetDMonValue()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            await manager.WriteValue(new DataMonitorWriteValueArgs { BoxNo = Box1, DataMonitorUid = 2002, Value = "1400" });
            // The V2 arguments name the point by group and name, and the read below shows that
            // Pressure in group Press is uid 2001.
            await manager.WriteValue(new DataMonitorWriteValueArgsV2 { BoxNo = Box1, DataMonitorName = "Pressure", DataMonitorGroupName = "Press", Value = "13.5" });

            Assert.Equal("1400", await Value(manager, Box1, 2002));
            Assert.Equal("13.5", await Value(manager, Box1, 2001));
        }

        [Fact]
        public async Task WriteValueWordByBit_changes_one_bit_and_keeps_the_others()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // Sets bit 1 of point 2004 to true.
            await manager.WriteValueWordByBit(new DmonWriteValueByBitArgsV2 { BoxNo = Box1, DmonId = 2004, BitIndex = 1, Value = true });

            // 7 is binary 111: bit 1 is now set, and bits 0 and 2, which the write did not touch,
            // are still set.
            Assert.Equal("7", await Value(manager, Box1, 2004));
        }

        [Fact]
        public async Task MultiWriteValue_on_one_box_answers_each_points_outcome()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // Outcomes come back as int codes keyed by uid, one for every key in Values, including
            // the ones the box refuses.
            var result = await manager.MultiWriteValue(new MultiWriteValueInput
            {
                BoxNo = Box1, Values = new Dictionary<long, string> { [2001] = "14", [2003] = "4", [999] = "1" }
            });

            Assert.Equal(ErrorCode.OK, (ErrorCode)result.Results[2001]);
            Assert.Equal(ErrorCode.DMonItemCannotWrite, (ErrorCode)result.Results[2003]);
            Assert.Equal(ErrorCode.DMonItemNotExists, (ErrorCode)result.Results[999]);
            Assert.Equal("14", await Value(manager, Box1, 2001));
            // The refused write leaves read-only 2003 at its earlier value of 3.
            Assert.Equal("3", await Value(manager, Box1, 2003));
        }

        [Fact]
        public async Task Multi_box_writes_are_logged_and_the_failed_ones_written_again()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            var first = await manager.MultiWriteValue(new List<MultiWriteValueRequest>
            {
                new MultiWriteValueRequest { BoxNo = Box1, Values = new Dictionary<long, string> { [2002] = "900" } },
                new MultiWriteValueRequest { BoxNo = Box3, Values = new Dictionary<long, string> { [2101] = "60" } },
                new MultiWriteValueRequest { BoxNo = Offline, Values = new Dictionary<long, string> { [2201] = "1" } }
            });
            // The log has one row per point in request order, and the offline box is recorded as
            // BoxOffLine instead of failing the whole call.
            var log = await manager.MultiWriteLog(first.RequestId);
            Assert.Equal(new[] { (Box1, 2002L, "900", ErrorCode.OK), (Box3, 2101L, "60", ErrorCode.OK), (Offline, 2201L, "1", ErrorCode.BoxOffLine) },
                log.Select(l => (l.BoxNo, l.DmonId, l.Value, (ErrorCode)l.Result)));
            Assert.Equal("60", await Value(manager, Box3, 2101));

            // Writing again by RequestId creates a new request that holds only the row that
            // failed.
            var again = await manager.MultiWriteValueAgain(new MultiWriteValueAgainRequest { RequestId = first.RequestId });

            Assert.NotEqual(first.RequestId, again.RequestId);
            var retried = Assert.Single(await manager.MultiWriteLog(again.RequestId));
            Assert.Equal((Offline, 2201L), (retried.BoxNo, retried.DmonId));
        }

        [Fact]
        public async Task Control_groups_write_their_values_keep_the_last_record_and_write_an_item_again()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            Assert.Equal(new[] { "Line start", "Line stop" }, (await manager.GetBatchGroups()).Select(g => g.Name));
            // Group 1 is Line start; it writes 1200 to 2002 on Box1 and 80 to 2101 on Box3.
            await manager.BatchGroupWrite(new BatchControlWriteRequest { GroupId = 1 });
            Assert.Equal(("1200", "80"), (await Value(manager, Box1, 2002), await Value(manager, Box3, 2101)));
            var record = await manager.GetControlGroupLastRecord(new BatchWriteValueRecordRequest { GroupId = 1 });
            Assert.Equal(new[] { (2002L, ErrorCode.OK), (2101L, ErrorCode.OK) }, record.Select(r => (r.DmonId, (ErrorCode)r.Result)));

            // Overwrites 2002 so the single-item write below must put 1200 back.
            await manager.WriteValue(new DataMonitorWriteValueArgs { BoxNo = Box1, DataMonitorUid = 2002, Value = "5" });
            // record[0] is the 2002 row, and its Uid alone is enough to repeat that item's write.
            await manager.BatchControlGroupSingleItemWriteValueAgain(new BatchControlWriteSingleItemRequest { Uid = record[0].Uid });

            Assert.Equal("1200", await Value(manager, Box1, 2002));
        }

        [Fact]
        public async Task Writing_a_read_only_point_throws_BoxMonitorPointException()
        {
            await using var cloud = await Cloud.StartAsync();

            // A read-only point written with the first argument type fails as
            // BoxMonitorPointException with this fixed message.
            var e = await Assert.ThrowsAsync<BoxMonitorPointException>(() =>
                cloud.Manager().WriteValue(new DataMonitorWriteValueArgs { BoxNo = Box1, DataMonitorUid = 2003, Value = "1" }));
            Assert.Equal("Box monitor point read only", e.Message);
        }

        [Fact]
        public async Task Writing_an_unknown_point_throws_BoxMonitorPointException()
        {
            await using var cloud = await Cloud.StartAsync();

            var e = await Assert.ThrowsAsync<BoxMonitorPointException>(() =>
                cloud.Manager().WriteValue(new DataMonitorWriteValueArgs { BoxNo = Box1, DataMonitorUid = 999, Value = "1" }));
            Assert.Equal("Monitor definition point is not found.", e.Message);
        }

        [Fact]
        public async Task A_coded_400_throws_BoxException_with_the_codes_description()
        {
            await using var cloud = await Cloud.StartAsync();

            // Through the V2 arguments, point 2102 on Box3 fails with a code that becomes a
            // BoxException carrying that code's description.
            var e = await Assert.ThrowsAsync<BoxException>(() =>
                cloud.Manager().WriteValue(new DataMonitorWriteValueArgsV2 { BoxNo = Box3, DataMonitorUid = 2102, Value = "1" }));
            Assert.Equal(ErrorCode.DMonItemCannotWrite.ToDescription(), e.Message);
        }

        [Fact]
        public async Task Writing_one_point_again_too_soon_throws_the_access_frequency_message()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            // The first write to 2101 succeeds, and a second write to the same point right after
            // it is refused.
            await manager.WriteValue(new DataMonitorWriteValueArgsV2 { BoxNo = Box3, DataMonitorUid = 2101, Value = "1" });

            // Assert.ThrowsAsync matches the exact type, so the refused write must throw a plain
            // Exception, not a subclass such as BoxException.
            var e = await Assert.ThrowsAsync<Exception>(() =>
                manager.WriteValue(new DataMonitorWriteValueArgsV2 { BoxNo = Box3, DataMonitorUid = 2101, Value = "2" }));
            Assert.Equal(ErrorCode.AccessFrequencyFast.ToDescription(), e.Message);
        }
    }
}
