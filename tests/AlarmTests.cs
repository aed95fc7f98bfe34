/*
 * Exercises the alarm calls of the client manager against a cloud started from seeded data. It
 * covers definitions through the first and the V2 API, events filtered by time window, name and
 * ids, and confirmation with its pushed event. It also covers box alarm groups, alarm contacts and
 * the exceptions the client raises for unknown definitions, foreign groups and coded 400 answers.
 * Every test starts its own cloud with Cloud.StartAsync and disposes it through await using when
 * it ends. Most tests use cloud.Manager() for plain request and answer calls; the confirmation
 * test takes a started manager because its result arrives as an event.
 */
using ObbeNia.Contract;

namespace ObbeNia.Tests
{
    public class AlarmTests
    {
        /// <summary>
        /// Number of the seeded box whose definitions, events and alarm groups most of these tests
        /// read and change.
        /// </summary>
        private const string Press = "300000001";
        /// <summary>
        /// Kind is Utc so the event queries below send an unambiguous start of the seeded window.
        /// </summary>
        private static readonly DateTime May1 = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);

        [Fact]
        public async Task First_api_definitions_are_added_updated_read_with_their_state_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // The seeded definitions already carry a state: 601 is triggered and 602 has
            // recovered, so the read must return state along with name.
            var seeded = await manager.GetAlarmMonitorDefintions(new BoxArgs(Press));
            Assert.Contains(seeded, d => d.AlarmDefinitionId == 601 && d.AlarmDefinitionName == "Oil pressure low" && d.State == AlarmState.Trigger);
            Assert.Contains(seeded, d => d.AlarmDefinitionId == 602 && d.State == AlarmState.Recover);

            // Alarm group 501 belongs to this box; the last-but-one test uses 502 to reach the
            // AlarmGroupException path instead.
            var id = await manager.AddAlarmDefiniton(new AddAlarmDefinitonArgs
            {
                BoxNo = Press, AlarmGroupUid = 501, DataType = DataType.Short, MainAddress = "100", AlarmMessage = "Pump dry"
            });
            var added = await manager.GetAlarmMonitorDefiniton(new GetAlarmDefinitionArgs { BoxNo = Press, Uid = id });
            // A freshly added definition reads back as recovered, with its AlarmMessage as its
            // AlarmDefinitionName.
            Assert.Equal(("Pump dry", AlarmState.Recover), (added.AlarmDefinitionName, added.State));

            // The update repeats AlarmGroupUid 501 along with the new message.
            await manager.UpdateAlarmDefinition(new UpdateAlarmDefinitonArgs { BoxNo = Press, AlarmDefUid = id, AlarmGroupUid = 501, AlarmMessage = "Pump running dry" });
            Assert.Equal("Pump running dry", (await manager.GetAlarmMonitorDefiniton(new GetAlarmDefinitionArgs { BoxNo = Press, Uid = id })).AlarmDefinitionName);

            await manager.RemoveAlarmDefinition(new RemoveAlarmDefinitionArgs { BoxNo = Press, AlarmDefUid = id });
            Assert.DoesNotContain(await manager.GetAlarmMonitorDefintions(new BoxArgs(Press)), d => d.AlarmDefinitionId == id);
        }

        [Fact]
        public async Task V2_definitions_are_added_updated_read_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            var ids = await manager.AddAlarmDefinitionV2(new AddAlarmDefArgsV2
            {
                BoxNo = Press,
                AddAlarms = new[] { new AlarmDefintitionDtoV2 { Name = "Door open", TagName = "Door", DeviceTagMapper = new DeviceTagMapper() } }
            });
            var all = await manager.GetAllAlarmDefinitionsV2(new BoxArgs(Press));
            // The V2 list also shows 601 from the seed, so both APIs read the same set of
            // definitions.
            Assert.Contains(all, d => d.Id == 601 && d.TagName == "OilPressure");
            Assert.Equal("Door", Assert.Single(all, d => d.Id == ids.Single() && d.Name == "Door open").DeviceTagMapper.Name);

            await manager.UpdateAlarmDefinitionV2(new UpdateAlarmDefArgsV2
            {
                BoxNo = Press,
                UpdateAlarms = new[] { new AlarmDefintitionDtoV2 { Id = ids[0], Name = "Door left open", TagName = "Door" } }
            });
            // GetSomeAlarmDefinitionDtosV2 returns only the definitions whose ids are given, here
            // the single one added above.
            var some = await manager.GetSomeAlarmDefinitionDtosV2(new GetSomeAlarmArgsV2 { BoxNo = Press, Ids = ids });
            Assert.Equal("Door left open", Assert.Single(some).Name);

            await manager.RemoveAlarmDefinitionV2(new RemoveAlarmDefArgsV2 { BoxNo = Press, Ids = ids });
            Assert.DoesNotContain(await manager.GetAllAlarmDefinitionsV2(new BoxArgs(Press)), d => d.Id == ids[0]);
        }

        [Fact]
        public async Task Alarm_events_are_filtered_by_time_range_limit_name_and_ids()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            // Every query spans from begin to five days after May1 on the press box; only begin,
            // limit and name vary.
            AlarmEventQuery Query(DateTime begin, int limit, string name = null) =>
                new AlarmEventQuery { BoxNo = Press, BeginTime = begin, EndTime = May1.AddDays(5), Limit = limit, Name = name };

            var all = await manager.GetAlarmEvents(Query(May1, 10));
            // Events come back oldest first: one for 601, then two for 602.
            Assert.Equal(new long[] { 601, 602, 602 }, all.Select(e => e.Uid));
            Assert.Equal(new[] { "84", "93" }, (await manager.GetAlarmEvents(Query(May1, 10, "Motor overheat"))).Select(e => e.Value));
            // With Limit 1 only the earliest event, the oil pressure one, is kept.
            Assert.Equal("Oil pressure low", Assert.Single(await manager.GetAlarmEvents(Query(May1, 1))).Name);
            // Starting 8.2 hours (08:12) after May1 drops the earliest event and leaves the other
            // two, so it lies before 08:12 and they lie after.
            Assert.Equal(2, (await manager.GetAlarmEvents(Query(May1.AddHours(8.2), 10))).Count);

            var belt = await manager.GetAlarmEvents2(new AlarmEventQuery2
            {
                BoxNo = "300000003", Ids = new long[] { 603 }, BeginTime = May1, EndTime = May1.AddDays(5), Limit = 10
            });
            // The expected DateTime has Kind Unspecified; DateTime equality compares ticks only,
            // so a Utc timestamp with the same ticks still matches.
            Assert.Equal(("Conveyor belt stopped", new DateTime(2024, 5, 3, 12, 0, 0)), (Assert.Single(belt).Message, belt[0].Timestamp));
        }

        [Fact]
        public async Task ConfirmAlarm_confirms_the_alarm_and_pushes_alarmConfirmed()
        {
            await using var cloud = await Cloud.StartAsync();
            // A started manager is needed here, because the confirmation reaches the test through
            // the AlarmConfirmed event rather than as the call's result.
            var manager = await cloud.StartedManager();
            IList<AlarmConfirmDefinitonArgs> confirmed = null;
            manager.AlarmConfirmed += (s, e) => confirmed = e;

            await manager.ConfirmAlarm(new AlarmConfirmArgs { BoxNo = Press, AlarmUid = 601 });

            // The push arrives after ConfirmAlarm has returned, so the test polls until the
            // handler has stored it.
            await Cloud.Until(() => confirmed != null);
            var item = Assert.Single(confirmed);
            // The pushed item names the alarm and box and carries the value "1.6" as a string.
            Assert.Equal((601L, Press, "Oil pressure low", "1.6"), (item.Uid, item.BoxNo, item.Name, item.Value));
            var def = await manager.GetAlarmMonitorDefiniton(new GetAlarmDefinitionArgs { BoxNo = Press, Uid = 601 });
            // Besides the push, the stored definition moves from Trigger to AlarmConfirmed.
            Assert.Equal(AlarmState.AlarmConfirmed, def.State);
        }

        [Fact]
        public async Task Box_alarm_groups_are_added_updated_and_removed()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            Task<IList<BoxAlarmGroupDto>> Groups() => manager.GetBoxAlarmGroupsV2(new BoxArgs(Press));
            Assert.Equal("Press alarms", Assert.Single(await Groups()).Name);

            await manager.AddBoxAlarmGroupV2(new AddBoxAlarmGroupArgs { BoxNo = Press, Name = "Safety" });
            // The new group's uid is found by its name in the fresh list.
            var uid = Assert.Single(await Groups(), g => g.Name == "Safety").Uid;
            await manager.UpdateBoxAlarmGroupV2(new UpdateBoxAlarmGroupArgs { BoxNo = Press, Uid = uid, Name = "Safety circuit" });
            Assert.Contains(await Groups(), g => g.Uid == uid && g.Name == "Safety circuit");

            await manager.RemoveBoxAlarmGroupV2(new RemoveBoxAlarmGroupArgs { BoxNo = Press, Uid = uid });
            Assert.DoesNotContain(await Groups(), g => g.Uid == uid);
        }

        [Fact]
        public async Task Alarm_contacts_are_added_updated_and_removed_on_the_comm_server()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            // Contacts take no box number: the list starts with the single seeded contact.
            Assert.Equal("Shift lead", Assert.Single(await manager.GetAlarmContactsV2()).Name);

            await manager.AddAlarmContactV2(new AddAlarmContactArgs { Name = "Maintenance" });
            var uid = Assert.Single(await manager.GetAlarmContactsV2(), c => c.Name == "Maintenance").Uid;
            await manager.UpdateAlarmContactV2(new UpdateAlarmContactArgs { Uid = uid, Name = "Night maintenance" });
            Assert.Contains(await manager.GetAlarmContactsV2(), c => c.Uid == uid && c.Name == "Night maintenance");

            await manager.RemoveAlarmContactV2(new RemoveAlarmContactArgs { Uid = uid });
            Assert.DoesNotContain(await manager.GetAlarmContactsV2(), c => c.Uid == uid);
        }

        [Fact]
        public async Task Unknown_alarm_definition_ends_in_AlarmDefinitionException()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // Uid 999 is not a definition of the box; both update and remove must fail with the
            // same exception type.
            await Assert.ThrowsAsync<AlarmDefinitionException>(() =>
                manager.UpdateAlarmDefinition(new UpdateAlarmDefinitonArgs { BoxNo = Press, AlarmDefUid = 999, AlarmGroupUid = 501 }));
            await Assert.ThrowsAsync<AlarmDefinitionException>(() =>
                manager.RemoveAlarmDefinition(new RemoveAlarmDefinitionArgs { BoxNo = Press, AlarmDefUid = 999 }));
        }

        [Fact]
        public async Task Adding_a_definition_to_an_alarm_group_the_box_lacks_ends_in_AlarmGroupException()
        {
            await using var cloud = await Cloud.StartAsync();

            // 502 is an alarm group uid the press box lacks, so the add fails with
            // AlarmGroupException rather than creating a definition.
            await Assert.ThrowsAsync<AlarmGroupException>(() => cloud.Manager().AddAlarmDefiniton(
                new AddAlarmDefinitonArgs { BoxNo = Press, AlarmGroupUid = 502, AlarmMessage = "Wrong group" }));
        }

        [Fact]
        public async Task A_coded_400_ends_in_BoxException_with_the_codes_description()
        {
            await using var cloud = await Cloud.StartAsync();

            // "Oil pressure low" is already the name of definition 601. The duplicate is answered
            // with a coded 400, and the client turns the code into a BoxException.
            var error = await Assert.ThrowsAsync<BoxException>(() => cloud.Manager().AddAlarmDefinitionV2(new AddAlarmDefArgsV2
            {
                BoxNo = Press, AddAlarms = new[] { new AlarmDefintitionDtoV2 { Name = "Oil pressure low" } }
            }));

            // The message is the description of the error code, not raw response text.
            Assert.Equal(ErrorCode.AlarmItemNameExists.ToDescription(), error.Message);
        }
    }
}
