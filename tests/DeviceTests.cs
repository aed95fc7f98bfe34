/*
 * Tests the device side of the client manager: PLC drivers and device specifications, downloading
 * PLC configurations to a box and restarting it, V2 device downloads, VNC access, MQTT settings
 * and sync, and user features. Some assertions look past the manager into the cloud's state,
 * reading the bytes and sync marks the box received through State.DevicesOf(State.FindBox(...)).
 * The download test shows the two-step order: DownLoadPlcs only stores configurations, and the
 * devices appear in GetPlcDeviceV2 and GetBoxDeviceList after DownLoadPlcsRestart. Error tests
 * cover an unsupported box type, a login without features, a plain error status and a coded 400.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using ObbeNia.Contract;
using ObbeNia.CustomeException;
using ObbeNia.Impl;

namespace ObbeNia.Tests
{
    public class DeviceTests
    {
        private const string Press = "300000001";
        private const string Paint = "300000002";
        private const string Conveyor = "300000003";

        [Fact]
        public async Task Device_specifications_give_the_PLC_drivers_and_the_registers_that_fit_a_data_type()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            var plcs = await manager.GetPlcs();
            var byBoxType = await manager.GetDevicePlcByBoxType(BoxTypes.RK9738);
            var specs = await manager.GetDeviceSpecifications();
            var meter = await manager.GetDeviceSpecification(new GetDeviceSpecificationArgs { DeviceId = 3, DataType = DataType.Short });

            Assert.Equal(new[] { "Serial PLC", "Power meter" }, plcs.ComPortPlcs.Select(p => p.Name));
            var serial = plcs.ComPortPlcs[0];
            // Parity is compared as its integer value.
            Assert.Equal((9600, 8, 2, 1), (serial.BaudRate, serial.DataBits, (int)serial.Parity, serial.Int32Order));
            Assert.Equal(new[] { "S-100", "S-200" }, serial.SupportedPlcs);
            var ethernet = Assert.Single(plcs.EthernetPlcs);
            Assert.Equal(("Ethernet PLC", "127.0.0.1", 502, 500), (ethernet.Name, ethernet.IP, ethernet.Port, ethernet.PlcResponseTimeout));
            Assert.Equal(new[] { "Serial PLC", "Ethernet PLC" }, byBoxType.Select(p => p.Name));
            // Only the third specification, the one with id 3, lists registers; it has four.
            Assert.Equal(new[] { 0, 0, 4 }, specs.Select(s => s.Registers.Count));
            Assert.Equal(19200, specs[2].SerialPortSettings.BaudRate);
            Assert.Equal("Power meter", meter.Name);
            // Asking for DataType.Short narrows its four registers to the two that fit, X and D.
            Assert.Equal(new[] { "X", "D" }, meter.Registers.Select(r => r.Name));

            // A main server that answers with an error status is reported as such.
            var wrongServer = cloud.Keep(new FBoxClientManager(cloud.Url, cloud.Url + "/nothing", cloud.Url,
                new DefaultCredentialProvider(Cloud.ClientId, Cloud.ClientSecret, Cloud.User, Cloud.Password), "test-client", null, new HttpClient()));
            // A plain error status surfaces as HttpRequestException, not as one of the client's
            // own exceptions, which the tests below get from coded answers.
            await Assert.ThrowsAsync<HttpRequestException>(() => wrongServer.GetDeviceSpecifications());
        }

        [Fact]
        public async Task DownLoadPlcs_hands_the_box_its_configuration_bytes_and_DownLoadPlcsRestart_makes_it_run_them()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            var plcs = await manager.GetPlcs();

            // Serial PLCs are keyed by their port number 1; the Ethernet ones are stored below
            // under port 4096.
            await manager.DownLoadPlcs(new DownLoadPlcArgs
            {
                BoxNo = Press,
                ComPortPlcs = new Dictionary<int, ComPortPlc> { [1] = plcs.ComPortPlcs[0] },
                EthernetPlcs = plcs.EthernetPlcs
            });

            var configs = cloud.State.DevicesOf(cloud.State.FindBox(Press)).PlcConfigs;
            Assert.Equal(new[] { (1, 1L), (4096, 2L) }, configs.Select(c => (c.PortNo, c.PlcId)));
            byte[] com = configs[0].Config, eth = configs[1].Config;
            // Each configuration is 48 bytes; the asserts pin fields by offset in the machine's
            // byte order, as BitConverter reads them.
            Assert.Equal(new[] { 48, 48 }, new[] { com.Length, eth.Length });
            // The serial block holds port 1 at offset 8, baud 9600 as a 32-bit value at 16, and at
            // 22 the value 1, which matches its PlcId.
            Assert.Equal((1, 9600u, 1), (BitConverter.ToUInt16(com, 8), BitConverter.ToUInt32(com, 16), BitConverter.ToUInt16(com, 22)));
            // The Ethernet block holds 4096 at offset 8, 502 at 14 and 2, its PlcId, at 22; its
            // IPv4 address bytes follow at 16–19.
            Assert.Equal((4096, 0x55, 502, 2), (BitConverter.ToUInt16(eth, 8), BitConverter.ToUInt16(eth, 10), BitConverter.ToUInt16(eth, 14), BitConverter.ToUInt16(eth, 22)));
            Assert.Equal(new byte[] { 127, 0, 0, 1 }, eth.Skip(16).Take(4));
            // Right after the download nothing runs yet: the V2 list is empty and the box still
            // lists its old PLC1.
            Assert.Empty(await manager.GetPlcDeviceV2(new BoxArgs { BoxNo = Press }));
            Assert.Equal("PLC1", Assert.Single(await manager.GetBoxDeviceList(new BoxArgs(Press))).DeviceName);

            await manager.DownLoadPlcsRestart(new BoxArgs { BoxNo = Press });

            var running = await manager.GetPlcDeviceV2(new BoxArgs { BoxNo = Press });
            var devices = await manager.GetBoxDeviceList(new BoxArgs(Press));
            // After the restart the downloaded PLCs run as devices 1 and 2 on ports 1 and 4096,
            // and both lists agree.
            Assert.Equal(new[] { (1L, 1, "Serial PLC"), (2L, 4096, "Ethernet PLC") }, running.Select(p => (p.DeviceId, p.PortNo, p.Name)));
            Assert.Equal(running.Select(p => (p.DeviceId, p.PortNo, p.Name)), devices.Select(d => (d.DeviceId, d.PortNo, d.DeviceName)));
        }

        [Fact]
        public async Task DownLoadPlcsV2_gives_the_box_the_devices_that_GetPlcDeviceV2_lists()
        {
            await using var cloud = await Cloud.StartAsync();
            // Setting Conveyor's BoxType to 1 in the cloud state lets the V2 download succeed;
            // Press keeps RK9738, which the last-but-one test shows is refused.
            cloud.State.FindBox(Conveyor).BoxType = 1;
            var manager = cloud.Manager();

            await manager.DownLoadPlcsV2(new AddOrUpdatePlcDeviceArgsV2
            {
                BoxNo = Conveyor,
                PlcList = new List<PlcDeviceDtoV2> { new PlcDeviceDtoV2 { DeviceId = 3, PortNo = 2, Name = "Meter A" } }
            });

            var device = Assert.Single(await manager.GetPlcDeviceV2(new BoxArgs { BoxNo = Conveyor }));
            Assert.Equal((3L, 2, "Meter A"), (device.DeviceId, device.PortNo, device.Name));
        }

        [Fact]
        public async Task OpenVNC_opens_a_VNC_device_of_the_box_through_the_relay_token()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            var box = new BoxArgs { BoxNo = Press };

            var devices = await manager.GetVNCDevice(box);
            var panel = await manager.OpenVNC(box, devices[0]);
            var camera = await manager.OpenVNC(box, devices[1]);
            // A device the box does not have (PlcId 99) answers null rather than an exception.
            var unknown = await manager.OpenVNC(box, new VNCDeviceDto { PlcId = 99 });

            Assert.Equal(new[] { "Panel", null }, devices.Select(d => d.Alias));
            Assert.Equal(("127.0.0.1", 5900), (devices[1].Ip, devices[1].Port));
            const string page = "http://127.0.0.1/vnc/vnc.html?p=";
            Assert.StartsWith(page, panel.Url);
            // The part after "?p=" is Base64 of a JSON object with name, password and relay token;
            // the name joins the box number and the device alias.
            var info = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(panel.Url.Substring(page.Length))));
            Assert.Equal(("300000001-Panel", "vnc-pass"), ((string)info["name"], (string)info["password"]));
            // The same token appears in both the ws and wss relay URLs.
            Assert.Equal("ws://127.0.0.1/websockify?token=" + info["token"], panel.Ws);
            Assert.Equal("wss://127.0.0.1/websockify?token=" + info["token"], panel.Wss);
            // Each device gets its own relay token, so the two sockets differ.
            Assert.NotEqual(panel.Ws, camera.Ws);
            Assert.Null(unknown);
        }

        [Fact]
        public async Task GetMqttSetting_returns_what_MqttSettings_set_and_the_box_syncs_its_items_to_MQTT()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            var box = new BoxArgs { BoxNo = Press };

            await manager.MqttSettings(new MqttSettingArgs { BoxNo = Press, MqttSetting = new MqttSetting { Host = "broker.local", Port = 1883 } });
            var setting = await manager.GetMqttSetting(box);
            await manager.SyncMqttDmonDefs(box);
            await manager.SyncMqttAlarms(box);

            Assert.Equal(("broker.local", 1883), (setting.Host, setting.Port));
            // Order() sorts the sync marks, so the test does not depend on which sync call the
            // cloud recorded first.
            Assert.Equal(new[] { "alarm", "dmon" }, cloud.State.DevicesOf(cloud.State.FindBox(Press)).MqttSynced.Order());
        }

        [Fact]
        public async Task GetFeatures_lists_the_users_features()
        {
            await using var cloud = await Cloud.StartAsync();

            Assert.Equal(new[] { "plcDownload", "vnc", "mqtt" }, await cloud.Manager().GetFeatures());
        }

        [Fact]
        public async Task GetFeatures_for_a_login_without_features_ends_in_FeatureException()
        {
            await using var cloud = await Cloud.StartAsync();
            // Only client id and secret are given, so the token is issued for a client rather than
            // a user, and the test expects the features request to be refused with 404.
            var manager = cloud.Manager(new DefaultCredentialProvider(Cloud.ClientId, Cloud.ClientSecret));

            var error = await Assert.ThrowsAsync<FeatureException>(() => manager.GetFeatures());

            Assert.Equal(404, error.StatusCode);
        }

        [Fact]
        public async Task DownLoadPlcsV2_to_a_box_type_that_cannot_download_devices_ends_in_BoxNotSupportDownloadDeviceException()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            var error = await Assert.ThrowsAsync<BoxNotSupportDownloadDeviceException>(() => manager.DownLoadPlcsV2(new AddOrUpdatePlcDeviceArgsV2
            {
                BoxNo = Press,
                PlcList = new List<PlcDeviceDtoV2> { new PlcDeviceDtoV2 { DeviceId = 1, PortNo = 1, Name = "PLC" } }
            }));

            Assert.Equal(BoxTypes.RK9738, error.BoxType);
            // A refused download leaves the box without devices.
            Assert.Empty(await manager.GetPlcDeviceV2(new BoxArgs { BoxNo = Press }));
        }

        [Fact]
        public async Task A_400_with_X_FBox_Code_ends_in_BoxException_with_the_codes_description()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            var error = await Assert.ThrowsAsync<BoxException>(() =>
                manager.MqttSettings(new MqttSettingArgs { BoxNo = Paint, MqttSetting = new MqttSetting { Host = "broker.local", Port = 1883 } }));

            // The message is compared as a literal here, where the other files compare with
            // ErrorCode descriptions; Paint is the seeded offline box.
            Assert.Equal("FBox离线", error.Message);
        }
    }
}
