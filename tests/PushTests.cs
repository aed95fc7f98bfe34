/*
 * Checks that pushes from the cloud reach the manager's events and observables. Each test starts a
 * Cloud and usually takes a manager that is already started. It attaches handlers or
 * subscriptions, then asks the cloud through Control to push one event for one box number.
 * Cloud.Until then waits for the captured values before anything is asserted. Handlers write into
 * plain locals or ConcurrentQueue instances because pushes may arrive off the test's thread.
 * Several tests also check filtering by box number and the caches, such as GetBoxState, that
 * pushes keep current.
 */
using System.Collections.Concurrent;
using ObbeNia.Contract;
using ObbeNia.Impl;

namespace ObbeNia.Tests
{
    public class PushTests
    {
        /// <summary>
        /// Box numbers the cloud already knows; the tests expect Paint to start Offline and Press
        /// to be among the boxes of a started manager.
        /// </summary>
        private const string Press = "300000001";
        private const string Paint = "300000002";

        [Fact]
        public async Task A_box_going_online_raises_the_three_state_events_and_updates_the_cache_and_session()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            // The three handlers only store the last argument they received, and the Until below
            // waits until all three are set, so one push is checked through three different
            // events.
            BoxConnectionStateChangedEventArgs changed = null;
            IList<BoxConnectionStateItem> items = null;
            IList<BoxStateEntity> states = null;
            manager.BoxConnectionStateChanged += (s, e) => changed = e;
            manager.BoxConnectStateChanged += (s, e) => items = e;
            manager.BoxsConnectStateChanged += (s, e) => states = e;

            // This state push is the one the assertions read as Paint moving from Offline to
            // Online.
            await cloud.Control(Paint, new { @event = "state", state = 1 });

            await Cloud.Until(() => changed != null && items != null && states != null);
            Assert.Equal((Paint, BoxConnectionState.Offline, BoxConnectionState.Online), (changed.BoxNo, changed.OldState, changed.NewState));
            Assert.Equal(Paint, Assert.Single(items).BoxNo);
            Assert.Equal(BoxConnectionState.Online, Assert.Single(states).State);
            // GetBoxState reads the manager's own cache, so this shows the push updated that cache
            // as well as raising events.
            Assert.Equal(BoxConnectionState.Online, manager.GetBoxState().Single(b => b.BoxNo == Paint).State);
            // The box's new session reaches the call that names the box by its session alone.
            Assert.Empty(await manager.GetBoxDeviceList(new BoxArgs(Paint)));

            // A box that the cloud has given a new number is reported under that number.
            cloud.State.Boxes.Single(b => b.BoxNo == Paint).BoxNo = "300000009";
            // The box list is fetched between the rename and the push, so the manager already
            // holds the new number when the event arrives.
            await manager.GetBoxGroups();
            // Cleared so the Until below waits for the push under the new number rather than
            // passing on the event captured earlier.
            changed = null;
            await cloud.Control("300000009", new { @event = "state", state = 2 });
            await Cloud.Until(() => changed != null);
            Assert.Equal("300000009", changed.BoxNo);
        }

        [Fact]
        public async Task The_box_state_observable_emits_only_the_boxes_asked_for()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            var seen = new ConcurrentQueue<BoxStateChangedEvent>();
            // Only Paint is asked for, so the Press push sent first must be dropped by the filter.
            using var subscription = manager.GetBoxStateChangedObservable(new BoxCollectionArgs { BoxNos = new[] { Paint } })
                .Subscribe(list => { foreach (var e in list) seen.Enqueue(e); });

            await cloud.Control(Press, new { @event = "state", state = 2 });
            await cloud.Control(Paint, new { @event = "state", state = 1 });

            await Cloud.Until(() => seen.Count == 1);
            // Waits past the first match so that a late Press event would still arrive and fail
            // Assert.Single.
            await Task.Delay(300);
            var only = Assert.Single(seen);
            Assert.Equal((Paint, BoxConnectionState.Online), (only.BoxNo, only.ConnectState));
        }

        [Fact]
        public async Task Location_and_debug_messages_and_hub_states_reach_their_events()
        {
            await using var cloud = await Cloud.StartAsync();
            // The manager is built but not started, so the hub state handler is attached before
            // Start and can see the move to Connected.
            var manager = cloud.Manager();
            var hubStates = new ConcurrentQueue<SignalRMessageArgs>();
            manager.OnSignalRMessageEvent += (s, e) => hubStates.Enqueue(e);
            SignalREventArgs.BoxLocationArgs location = null;
            string message = null;
            manager.OnBoxLocationChanged += (s, e) => location = e;
            manager.MessageEvent += (s, e) => message = e;
            await manager.Start();
            // Both the cloud's connection counts and the client's own state change are awaited
            // before any push is sent.
            await Cloud.Until(() => cloud.State.MainHub.ConnectionCount == 1 && cloud.State.BoxHub.ConnectionCount == 1);
            await Cloud.Until(() => hubStates.Any(e => e.NewState == Microsoft.AspNet.SignalR.Client.ConnectionState.Connected));

            await cloud.Control(Press, new { @event = "location", latitude = 31.2, longitude = 121.5, radius = 50, address = "Dock 4" });
            await cloud.Control(Press, new { @event = "debug", message = "plc timeout" });

            await Cloud.Until(() => location != null && message != null);
            // BoxId 101 comes from the cloud's record of Press, not from the push, which carries
            // only position, radius and address; longitude is sent but not compared.
            Assert.Equal((101L, Press, 31.2, 50, "Dock 4"), (location.BoxId, location.BoxNo, location.Latitude, location.Radius, location.Address));
            Assert.Equal("plc timeout", message);
        }

        [Fact]
        public async Task A_box_reporting_its_batch_write_state_raises_MultiWriteResultChanged()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            IList<MultiWriteDmonValueResultDto> results = null;
            manager.MultiWriteResultChanged += (s, e) => results = e;
            // This request supplies the RequestId that the box then reports back in its batchWrite
            // push.
            var request = await manager.MultiWriteValue(new List<MultiWriteValueRequest>
            {
                new MultiWriteValueRequest { BoxNo = Press, Values = new Dictionary<long, string> { [2002] = "900" } }
            });

            await cloud.Control(Press, new { @event = "batchWrite", requestId = request.RequestId });

            await Cloud.Until(() => results != null);
            var result = Assert.Single(results);
            // Each result row joins the pushed request id with what was asked for: uid 2002, value
            // "900", and the OK code cast to int.
            Assert.Equal((request.RequestId, 2002L, "900", (int)ErrorCode.OK), (result.RequestId, result.DmonId, result.Value, result.Result));
            // Time must be a recent UTC time; a value left at its default would be far more than a
            // minute in the past.
            Assert.True(DateTime.UtcNow - result.Time < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public async Task Without_reconnect_a_dropped_hub_raises_the_disconnect_events()
        {
            await using var cloud = await Cloud.StartAsync();
            // Built directly so that the flag after the null can be false, the setting this test's
            // name calls without reconnect.
            var manager = cloud.Keep(new FBoxClientManager(cloud.Url, cloud.Url, cloud.Url, cloud.Url + "/cs",
                new DefaultCredentialProvider(Cloud.ClientId, Cloud.ClientSecret, Cloud.User, Cloud.Password),
                "test-client", null, false, new HttpClient()));
            string mainUrl = null;
            var boxDropped = false;
            manager.MainServerSignalRDisconnect += (s, e) => mainUrl = e;
            manager.BoxServerSignalRDisconnect += (s, e) => boxDropped = true;
            await manager.Start();

            await cloud.Control(Press, new { @event = "drop" });

            await Cloud.Until(() => mainUrl != null && boxDropped);
            // The main hub's disconnect event carries that hub's URL, which is cloud.Url followed
            // by /push/client/.
            Assert.Equal(cloud.Url + "/push/client/", mainUrl);
        }

        [Fact]
        public async Task A_box_raising_clearing_and_a_user_confirming_an_alarm_reach_the_alarm_events()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            AlarmTriggerDefinitionArgs triggered = null;
            AlarmRecoverDefinitonArgs recovered = null;
            AlarmConfirmDefinitonArgs confirmed = null;
            // Each alarm event carries a list, and these handlers expect exactly one entry per
            // list.
            manager.AlarmTriggered += (s, e) => triggered = e.Single();
            manager.AlarmRecoverd += (s, e) => recovered = e.Single();
            manager.AlarmConfirmed += (s, e) => confirmed = e.Single();

            // A recover for 601 and a trigger for 602 come as pushes, while the confirm is a
            // client call, so three different paths are covered.
            await cloud.Control(Press, new { @event = "recover", alarmId = 601, value = "2.4" });
            await cloud.Control(Press, new { @event = "alarm", alarmId = 602, value = "95" });
            await manager.ConfirmAlarm(new AlarmConfirmArgs { BoxNo = Press, AlarmUid = 602 });

            await Cloud.Until(() => triggered != null && recovered != null && confirmed != null);
            // Name is the alarm's defined name, which the push does not send; Value is the pushed
            // "95".
            Assert.Equal((Press, 602L, "95", "Motor overheat"), (triggered.BoxNo, triggered.Uid, triggered.Value, triggered.Name));
            Assert.Equal((Press, 601L, "2.4"), (recovered.BoxNo, recovered.Uid, recovered.Value));
            Assert.Equal((Press, 602L), (confirmed.BoxNo, confirmed.Uid));
        }

        [Fact]
        public async Task The_alarm_observables_give_the_boxes_asked_for_with_what_the_box_sent()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            var active = new ConcurrentQueue<BoxAlarmEvent>();
            var subscribed = new ConcurrentQueue<BoxAlarmEvent>();
            var press = new BoxCollectionArgs { BoxNos = new[] { Press } };
            // GetBoxAlarmEventObservable only forwards pushes (active ends with exactly the two
            // 602 entries), while SubscribeAlarmEvents first emits a snapshot.
            using var first = manager.GetBoxAlarmEventObservable(press).Subscribe(l => { foreach (var e in l) active.Enqueue(e); });
            using var second = manager.SubscribeAlarmEvents(press).Subscribe(l => { foreach (var e in l) subscribed.Enqueue(e); });
            // The snapshot holds the alarm that is triggered now.
            await Cloud.Until(() => subscribed.Any(e => e.AlarmId == 601 && e.State == AlarmState.Trigger));

            // Box 300000003 was not asked for, so its alarm must appear in neither queue.
            await cloud.Control("300000003", new { @event = "alarm", alarmId = 604, value = "15" });
            await cloud.Control(Press, new { @event = "alarm", alarmId = 602, value = "97" });
            await cloud.Control(Press, new { @event = "recover", alarmId = 602, value = "80" });

            // active holds only the two 602 pushes; subscribed also holds the snapshot, so it is
            // counted by AlarmId instead.
            await Cloud.Until(() => active.Count == 2 && subscribed.Count(e => e.AlarmId == 602) == 2);
            var raised = active.First();
            // The first forwarded entry is the trigger, with AlarmText taken from the alarm
            // definition rather than from the pushed value.
            Assert.Equal((BoxAlarmActiveState.Active, 602L, "97", "Motor above 90 C"), (raised.ActiveState, raised.AlarmId, raised.AlarmValue, raised.AlarmText));
            Assert.Equal((BoxAlarmActiveState.ReturnToNormal, 602L), (active.Last().ActiveState, active.Last().AlarmId));
            // BoxTime must be filled in, not left at its default.
            Assert.NotEqual(default, raised.BoxTime);
            Assert.DoesNotContain(active.Concat(subscribed), e => e.BoxNo != Press);
        }

        [Fact]
        public async Task SubscribeXPlatformEvents_starts_from_the_state_snapshot_then_follows_pushes()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            var seen = new ConcurrentQueue<BoxStateChangedEvent>();
            // Press and Paint are asked for, and the snapshot gives one entry for each before any
            // push is sent.
            using var subscription = manager.SubscribeXPlatformEvents(new BoxCollectionArgs { BoxNos = new[] { Press, Paint } })
                .Subscribe(l => { foreach (var e in l) seen.Enqueue(e); });
            await Cloud.Until(() => seen.Count == 2);
            Assert.Equal(BoxConnectionState.Offline, seen.Single(e => e.BoxNo == Paint).State);

            await cloud.Control(Paint, new { @event = "state", state = 1 });
            // A box outside the requested set, which checks that pushes are filtered the same way
            // the snapshot is.
            await cloud.Control("300000003", new { @event = "state", state = 2 });

            // Paint reaches two entries: its snapshot entry plus the pushed change.
            await Cloud.Until(() => seen.Count(e => e.BoxNo == Paint) == 2);
            Assert.Equal(BoxConnectionState.Online, seen.Last(e => e.BoxNo == Paint).State);
            Assert.DoesNotContain(seen, e => e.BoxNo == "300000003");
        }
        [Fact]
        public async Task Value_changes_reach_DataMonitorValueChanged_with_the_box_number_also_for_a_box_added_after_Start()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            var values = new ConcurrentQueue<DataMonitorValueChangedArgs>();
            manager.DataMonitorValueChanged += (s, e) => { foreach (var v in e) values.Enqueue(v); };
            // A second manager on the same cloud makes the changes, so the first one can learn of
            // them only through pushes.
            var other = cloud.Manager();
            await other.RegisterBox(new RegisterBoxArgs { BoxNo = "300000004", Alias = "Lathe", BoxGroupId = "2", BoxPassword = "4444" });
            var group = await other.AddDataMonitorGroup(new AddDataMonitorGroupArgs { BoxNo = "300000004", Name = "Spindle" });
            // Box 300000004 gets its group and Torque point only after the first manager started,
            // which is the case this test's name covers.
            await other.AddDataMonitorPoint(NewPoint("300000004", group, "Torque"));

            await other.WriteValue(new DataMonitorWriteValueArgs { BoxNo = Press, DataMonitorUid = 2001, Value = "13.1" });
            // This push names the point only by name, yet the event must still carry the new box's
            // number.
            await cloud.Control("300000004", new { @event = "value", name = "Torque", value = "42" });

            await Cloud.Until(() => values.Count == 2);
            // The write made through the other manager reaches this one as a value change that
            // carries the Press box number and its group name.
            Assert.Equal((Press, 2001L, "13.1", "Press"), (values.First().BoxNo, values.First().Uid, values.First().Value.ToString(), values.First().GroupName));
            Assert.Equal(("300000004", "Torque", "42"), (values.Last().BoxNo, values.Last().Name, values.Last().Value.ToString()));
        }

        [Fact]
        public async Task Boxes_and_points_registered_or_removed_elsewhere_raise_the_register_events()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            var events = new ConcurrentQueue<string>();
            manager.OnBoxRegisterEvent += (s, e) => events.Enqueue("box+ " + e.BoxNo);
            manager.OnBoxUnregisterEvent += (s, e) => events.Enqueue("box- " + e.BoxNo);
            manager.OnDMonRegisterEvent += (s, e) => events.Enqueue("dmon+ " + e.BoxNo);
            // DmonDefUids is joined with commas so that the removed uid can be matched within one
            // string.
            manager.OnDMonUnregisterEvent += (s, e) => events.Enqueue("dmon- " + e.BoxNo + " " + string.Join(",", e.DmonDefUids));
            var other = cloud.Manager();

            await other.RegisterBox(new RegisterBoxArgs { BoxNo = "300000004", Alias = "Lathe", BoxGroupId = "2", BoxPassword = "4444" });
            await Cloud.Until(() => events.Contains("box+ 300000004"));
            // 1001 is passed as the group uid of the new Press point.
            var uid = await other.AddDataMonitorPoint(NewPoint(Press, 1001, "OilTemp"));
            await Cloud.Until(() => events.Contains("dmon+ " + Press));
            await other.RemoveDataMonitorPoint(new RemoveDataMonitorDefinitionArgs { BoxNo = Press, Uid = uid });
            // 300000003 was one of this manager's boxes at Start; after the unregister push it
            // must also leave GetBoxState.
            await other.UnregisterBox(new UnregisterBoxArgs { BoxNo = "300000003" });
            await other.UnregisterBox(new UnregisterBoxArgs { BoxNo = "300000004" });

            await Cloud.Until(() => events.Contains($"dmon- {Press} {uid}") && events.Contains("box- 300000003") && events.Contains("box- 300000004"));
            Assert.DoesNotContain(manager.GetBoxState(), b => b.BoxNo == "300000003");
        }

        /// <summary>
        /// Builds one Float point definition with fixed register settings; only the box, group uid
        /// and name differ between callers.
        /// </summary>
        private static AddDataMonitorDefinitionArgs NewPoint(string boxNo, long group, string name)
        {
            return new AddDataMonitorDefinitionArgs
            {
                BoxNo = boxNo, DMonGroupUid = group, Name = name, MainAddress = "300", DataType = DataType.Float,
                RegId = 3, RegWidth = 32, DeviceId = 1, IntDigits = 3, FracDigits = 1
            };
        }
    }
}
