/*
 * Holds in-memory server state: groups and boxes read from the seed JSON, with every seeded box
 * marked registered. It creates two push hubs that answer an "hb" call with "hbr", and the box hub
 * pushes "initialize" to a new connection after 300 ms. Random access and refresh tokens are kept
 * in concurrent maps. Box lookups lock on the state object, and ids come from an atomic counter,
 * so the first NextId call returns 100001.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudStandIn
{
    public class BoxRecord
    {
        public long RegId { get; set; }
        public long Id { get; set; }
        public string BoxNo { get; set; }
        public string Alias { get; set; }
        public string Password { get; set; }
        public int BoxType { get; set; }
        public int ConnectionState { get; set; }
        public int SessionId { get; set; }
        public int Net { get; set; }
        public string Memo { get; set; }
        public long GroupId { get; set; }
        public bool Registered { get; set; }
    }

    public class GroupRecord
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The stand-in's memory: what seed.json gives and what the calls add. Every area keeps its
    /// own part here; lock on the state for changes.
    /// </summary>
    public partial class CloudState
    {
        public const int Online = 1;

        private long _nextId = 100000;
        private readonly ConcurrentDictionary<string, string> _accessTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> _refreshTokens = new ConcurrentDictionary<string, string>();

        public CloudState(JsonObject seed)
        {
            Seed = seed;
            foreach (var group in seed["groups"].AsArray())
            {
                Groups.Add(new GroupRecord { Id = (long)group["id"], Name = (string)group["name"] });
                foreach (var box in group["boxes"].AsArray())
                {
                    var record = box.Deserialize<BoxRecord>(StandIn.Json);
                    record.GroupId = (long)group["id"];
                    record.Registered = true;
                    Boxes.Add(record);
                }
            }
            MainHub = new SignalR2Hub(this, "/push/client");
            BoxHub = new SignalR2Hub(this, "/cs/api/push");
            MainHub.Invoked += (connection, method, args) => Heartbeat(MainHub, connection, method);
            BoxHub.Invoked += (connection, method, args) => Heartbeat(BoxHub, connection, method);
            BoxHub.Started += connection => Task.Delay(300).ContinueWith(_ => BoxHub.PushTo(connection, "initialize"));
        }

        public JsonObject Seed { get; }
        public List<GroupRecord> Groups { get; } = new List<GroupRecord>();
        public List<BoxRecord> Boxes { get; } = new List<BoxRecord>();
        public SignalR2Hub MainHub { get; }
        public SignalR2Hub BoxHub { get; }
        public CancellationToken Stopping { get; set; }

        /// <summary>Called after a write changed a monitor point's value; the history area records it.</summary>
        partial void OnValueWritten(BoxRecord box, long dmonUid, string name, string value);

        public long NextId()
        {
            return Interlocked.Increment(ref _nextId);
        }

        public BoxRecord FindBox(string boxNo)
        {
            lock (this)
            {
                return Boxes.FirstOrDefault(b => b.Registered && b.BoxNo == boxNo);
            }
        }

        public BoxRecord FindBox(long id)
        {
            lock (this)
            {
                return Boxes.FirstOrDefault(b => b.Registered && b.Id == id);
            }
        }

        /// <summary>The registration as the main server answers it, with this server as comm server.</summary>
        public object Registration(BoxRecord box, HttpRequest request)
        {
            var apiBaseUrl = $"{request.Scheme}://{request.Host}/cs/api/";
            return new
            {
                id = box.RegId,
                alias = box.Alias,
                owned = true,
                group = Groups.Where(g => g.Id == box.GroupId).Select(g => new { id = g.Id, name = g.Name }).FirstOrDefault(),
                box = new
                {
                    id = box.Id,
                    boxNo = box.BoxNo,
                    boxType = box.BoxType,
                    connectionState = box.ConnectionState,
                    currentSessionId = box.SessionId,
                    disabled = false,
                    net = box.Net,
                    networkType = box.Net,
                    memo = box.Memo,
                    commServer = new { apiBaseUrl, signalrUrl = apiBaseUrl + "push" }
                }
            };
        }

        public string IssueToken(string subject, bool withRefresh, out string refreshToken)
        {
            var token = Guid.NewGuid().ToString("N");
            _accessTokens[token] = subject;
            refreshToken = null;
            if (withRefresh)
            {
                refreshToken = Guid.NewGuid().ToString("N");
                _refreshTokens[refreshToken] = subject;
            }
            return token;
        }

        public string RefreshSubject(string refreshToken)
        {
            return refreshToken != null && _refreshTokens.TryGetValue(refreshToken, out var subject) ? subject : null;
        }

        /// <summary>The subject of the request's bearer token, or null when this server did not issue it.</summary>
        public string Subject(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && _accessTokens.TryGetValue(header.Substring(7), out var subject) ? subject : null;
        }

        public bool IsAuthorized(HttpRequest request)
        {
            return Subject(request) != null;
        }

        private static void Heartbeat(SignalR2Hub hub, string connection, string method)
        {
            if (string.Equals(method, "hb", StringComparison.OrdinalIgnoreCase))
            {
                hub.PushTo(connection, "hbr");
            }
        }
    }
}
