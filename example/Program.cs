// Logs in, starts the client, lists the box groups and boxes, sends both heartbeats, and prints a
// value change that the box hub pushes (the stand-in's control route plays the box).
// Usage: dotnet run --project example -- [baseUrl] [user] [password]
using ObbeNia;
using ObbeNia.Impl;

var baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
var user = args.Length > 1 ? args[1] : "demo";
var password = args.Length > 2 ? args[2] : "demo-pass";

var credentials = new DefaultCredentialProvider("demo-client", "demo-secret", user, password);
using var manager = new FBoxClientManager(baseUrl, baseUrl, baseUrl, credentials, "example", null, new HttpClient());
var heartbeats = new CountdownEvent(2);
manager.MainServerHeartbeartResponse += (s, e) => { Console.WriteLine("main server heartbeat answered"); heartbeats.Signal(); };
manager.BoxServerHeartbeartResponse += (s, e) => { Console.WriteLine("box server heartbeat answered"); heartbeats.Signal(); };
var valueChanged = new ManualResetEventSlim();
manager.DataMonitorValueChanged += (s, e) =>
{
    foreach (var value in e)
    {
        Console.WriteLine($"value pushed: box {value.BoxNo} {value.GroupName}/{value.Name} = {value.Value}");
    }
    valueChanged.Set();
};

await manager.Start();
foreach (var group in await manager.GetBoxGroups())
{
    Console.WriteLine($"group {group.Uid} {group.Name}");
    foreach (var box in group.Boxes)
    {
        Console.WriteLine($"  box {box.BoxNo} {box.Alias} {box.ConnectionState}");
    }
}

// The hubs connect in the background after Start; a heartbeat sent before that is retried.
await Connected(manager.SendMainServerHeartbeart);
await Connected(manager.SendBoxServerHeartbeart);
heartbeats.Wait(TimeSpan.FromSeconds(10));

using (var http = new HttpClient())
{
    var change = new StringContent("{\"event\":\"value\",\"name\":\"Pressure\",\"value\":\"13.1\"}", System.Text.Encoding.UTF8, "application/json");
    (await http.PostAsync(baseUrl + "/control/300000001", change)).EnsureSuccessStatusCode();
}
valueChanged.Wait(TimeSpan.FromSeconds(10));

static async Task Connected(Func<Task> send)
{
    for (var i = 0; ; i++)
    {
        try
        {
            await send();
            return;
        }
        catch (InvalidOperationException) when (i < 100)
        {
            await Task.Delay(100);
        }
    }
}
