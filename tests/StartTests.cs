/*
 * Covers login and hub connection handling of FBoxClientManager against a Cloud instance. It tests
 * the password and client credential grants, rejected credentials, and dropping the stored refresh
 * token. It also tests what Start, Restart, the single-hub connect calls and Dispose do to the
 * number of connections on each hub. Connections are checked from both ends: the cloud's per-hub
 * ConnectionCount and heartbeat responses counted on the client.
 */
using ObbeNia.Impl;

namespace ObbeNia.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Keeps the refresh token in a field so a test can read what the manager stored and
        /// whether Clean removed it.
        /// </summary>
        private sealed class StoringCredentials : DefaultCredentialProvider
        {
            private string _refreshToken = "";

            public StoringCredentials() : base(Cloud.ClientId, Cloud.ClientSecret, Cloud.User, Cloud.Password)
            {
            }

            public override void SetRefreshToken(string refreshtoken) => _refreshToken = refreshtoken;

            public override string GetRefreshToken() => _refreshToken;
        }

        [Fact]
        public async Task Password_grant_logs_in_and_user_info_holds_the_users_claims()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();

            // CheckToken performs the login, and GetUserInfo then returns the claims tied to the
            // resulting token.
            await manager.CheckToken();
            var claims = await manager.GetUserInfo();

            Assert.Contains(claims, c => c.Type == "name" && c.Value == Cloud.User);
            Assert.Contains(claims, c => c.Type == "email" && c.Value == "demo@example.com");
        }

        [Fact]
        public async Task Client_credentials_grant_logs_in_as_the_client()
        {
            await using var cloud = await Cloud.StartAsync();
            // The two-argument provider has no user or password, so the subject claim names the
            // client instead of a user.
            var manager = cloud.Manager(new DefaultCredentialProvider(Cloud.ClientId, Cloud.ClientSecret));

            await manager.CheckToken();
            var claims = await manager.GetUserInfo();

            Assert.Contains(claims, c => c.Type == "sub" && c.Value == "client:" + Cloud.ClientId);
        }

        [Fact]
        public async Task Wrong_password_or_client_secret_ends_in_LoginFailedException()
        {
            await using var cloud = await Cloud.StartAsync();

            // A wrong password and a wrong client secret must both surface as LoginFailedException
            // from CheckToken.
            await Assert.ThrowsAsync<LoginFailedException>(() =>
                cloud.Manager(new DefaultCredentialProvider(Cloud.ClientId, Cloud.ClientSecret, Cloud.User, "wrong")).CheckToken());
            await Assert.ThrowsAsync<LoginFailedException>(() =>
                cloud.Manager(new DefaultCredentialProvider(Cloud.ClientId, "wrong")).CheckToken());
        }

        [Fact]
        public async Task Clean_drops_the_stored_refresh_token()
        {
            await using var cloud = await Cloud.StartAsync();
            var credentials = new StoringCredentials();
            var manager = cloud.Manager(credentials);
            await manager.CheckToken();
            // After login the manager has handed a non-empty refresh token to the provider.
            Assert.NotEmpty(credentials.GetRefreshToken());

            manager.Clean();

            Assert.Empty(credentials.GetRefreshToken());
        }

        [Fact]
        public async Task Start_connects_both_hubs_and_heartbeats_are_answered()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            var main = 0;
            var box = 0;
            // Counters are bumped with Interlocked because the handlers may run off the test's
            // thread.
            manager.MainServerHeartbeartResponse += (s, e) => Interlocked.Increment(ref main);
            manager.BoxServerHeartbeartResponse += (s, e) => Interlocked.Increment(ref box);

            await Cloud.Connected(manager.SendMainServerHeartbeart);
            await Cloud.Connected(manager.SendBoxServerHeartbeart);

            await Cloud.Until(() => main > 0 && box > 0);
            Assert.Equal(1, cloud.State.MainHub.ConnectionCount);
            Assert.Equal(1, cloud.State.BoxHub.ConnectionCount);
            // Start also fills the box state cache, which holds three boxes here.
            Assert.Equal(3, manager.GetBoxState().Count);
        }

        [Fact]
        public async Task Restart_logs_in_again_and_keeps_one_connection_per_hub()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();
            var main = 0;
            manager.MainServerHeartbeartResponse += (s, e) => Interlocked.Increment(ref main);

            await manager.Restart();

            // Restart must not leave the old connections open, so each hub count settles back at
            // one.
            await Cloud.Until(() => cloud.State.MainHub.ConnectionCount == 1 && cloud.State.BoxHub.ConnectionCount == 1);
            await Cloud.Connected(manager.SendMainServerHeartbeart);
            await Cloud.Until(() => main > 0);
        }

        [Fact]
        public async Task ConnectMainSignalR_connects_the_main_hub_without_Start()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = cloud.Manager();
            var main = 0;
            manager.MainServerHeartbeartResponse += (s, e) => Interlocked.Increment(ref main);

            await manager.ConnectMainSignalR();

            await Cloud.Connected(manager.SendMainServerHeartbeart);
            await Cloud.Until(() => main == 1);
            // The box hub stays at zero connections because only the main hub was asked for.
            Assert.Equal(0, cloud.State.BoxHub.ConnectionCount);
        }

        [Fact]
        public async Task ConnectBoxSignalR_replaces_the_box_hub_client_that_Start_made()
        {
            await using var cloud = await Cloud.StartAsync();
            // Built directly with true for the flag that the drop test in PushTests sets to false,
            // so Start connects the box hub before ConnectBoxSignalR is called.
            var manager = cloud.Keep(new FBoxClientManager(cloud.Url, cloud.Url, cloud.Url, cloud.Url + "/cs",
                new DefaultCredentialProvider(Cloud.ClientId, Cloud.ClientSecret, Cloud.User, Cloud.Password),
                "test-client", null, true, new HttpClient()));
            await manager.Start();
            await Cloud.Connected(manager.SendBoxServerHeartbeart);
            var box = 0;
            manager.BoxServerHeartbeartResponse += (s, e) => Interlocked.Increment(ref box);

            await manager.ConnectBoxSignalR();

            await Cloud.Connected(manager.SendBoxServerHeartbeart);
            // A count of one shows that the earlier box hub connection was replaced rather than
            // joined by a second.
            await Cloud.Until(() => box > 0 && cloud.State.BoxHub.ConnectionCount == 1);
        }

        [Fact]
        public async Task Dispose_stops_the_hub_connections()
        {
            await using var cloud = await Cloud.StartAsync();
            var manager = await cloud.StartedManager();

            manager.Dispose();

            // Dispose returns synchronously, so the test polls until the cloud sees both hubs at
            // zero.
            await Cloud.Until(() => cloud.State.MainHub.ConnectionCount == 0 && cloud.State.BoxHub.ConnectionCount == 0);
        }
    }
}
