using System.Net.Http.Json;
using CloudStandIn;
using Microsoft.AspNetCore.Builder;
using ObbeNia;
using ObbeNia.Impl;

namespace ObbeNia.Tests
{
    /// <summary>
    /// One stand-in cloud, started in-process on a free 127.0.0.1 port, and the managers a test
    /// builds against it. Every test gets its own, so state never leaks between tests.
    /// </summary>
    public sealed class Cloud : IAsyncDisposable
    {
        public const string ClientId = "demo-client";
        public const string ClientSecret = "demo-secret";
        public const string User = "demo";
        public const string Password = "demo-pass";

        private readonly List<FBoxClientManager> _managers = new List<FBoxClientManager>();

        private Cloud(WebApplication app)
        {
            App = app;
            Url = app.BaseUrl();
            State = app.State();
        }

        public WebApplication App { get; }
        public string Url { get; }
        public CloudState State { get; }

        public static async Task<Cloud> StartAsync()
        {
            return new Cloud(await StandIn.StartAsync());
        }

        public FBoxClientManager Manager(DefaultCredentialProvider credentials = null)
        {
            return Keep(new FBoxClientManager(Url, Url, Url, credentials ?? new DefaultCredentialProvider(ClientId, ClientSecret, User, Password),
                "test-client", null, new HttpClient()));
        }

        /// <summary>
        /// A manager whose Start has connected both hubs: a heartbeat has gone through each. (A hub
        /// client disposed while it is still connecting waits out the library's stop timeout.)
        /// </summary>
        public async Task<FBoxClientManager> StartedManager()
        {
            var manager = Manager();
            await manager.Start();
            await Connected(manager.SendMainServerHeartbeart);
            await Connected(manager.SendBoxServerHeartbeart);
            return manager;
        }

        /// <summary>Plays the box: POST /control/{boxNo} on the stand-in.</summary>
        public async Task Control(string boxNo, object body)
        {
            using var http = new HttpClient();
            var response = await http.PostAsync(Url + "/control/" + boxNo, JsonContent.Create(body));
            response.EnsureSuccessStatusCode();
        }

        public FBoxClientManager Keep(FBoxClientManager manager)
        {
            _managers.Add(manager);
            return manager;
        }

        /// <summary>Waits up to ten seconds for a condition that a push or a connection makes true.</summary>
        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(condition(), "condition not met in time");
        }

        /// <summary>Retries a hub call until the hub connection has finished starting.</summary>
        public static async Task Connected(Func<Task> call)
        {
            for (var i = 0; ; i++)
            {
                try
                {
                    await call();
                    return;
                }
                catch (InvalidOperationException) when (i < 200)
                {
                    await Task.Delay(50);
                }
            }
        }

        public async ValueTask DisposeAsync()
        {
            foreach (var manager in _managers)
            {
                manager.Dispose();
            }
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }
}
