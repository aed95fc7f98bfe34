/*
 * Serves one hub's SignalR 2 endpoints over long polling and server-sent events, keeping a message
 * queue and a cursor for each connection that negotiate creates. Push and PushTo serialize hub
 * messages into each connection's channel. Receive drains the channel through Take and wraps each
 * batch in Envelope, which adds the batch size to the cursor. The event stream loops until the
 * client leaves, the connection is closed or the state is stopping, while a long poll waits at
 * most 5 seconds. Abort and DropAll remove connections and cancel them.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Microsoft.AspNetCore.WebUtilities;

namespace CloudStandIn
{
    /// <summary>
    /// The server side of the ASP.NET SignalR 2 protocol for one hub endpoint, on the long-polling
    /// and server-sent-events transports: negotiate, connect, reconnect, start, send, poll, ping and
    /// abort under &lt;prefix&gt;/signalr. Pushed hub messages are queued per connection.
    /// </summary>
    public sealed class SignalR2Hub
    {
        private sealed class Connection
        {
            public string Id;
            public long Cursor;
            public readonly Channel<string> Queue = Channel.CreateUnbounded<string>();
            public readonly CancellationTokenSource Closed = new CancellationTokenSource();
        }

        private static readonly JsonSerializerOptions ArgsJson = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        private static readonly JsonSerializerOptions ProtocolJson = new JsonSerializerOptions();
        private readonly ConcurrentDictionary<string, Connection> _connections = new ConcurrentDictionary<string, Connection>();
        private readonly CloudState _state;
        private readonly string _prefix;

        public SignalR2Hub(CloudState state, string prefix)
        {
            _state = state;
            _prefix = prefix;
        }

        /// <summary>Raised after a client's start request: the connection id.</summary>
        public event Action<string> Started;

        /// <summary>Raised when a client invokes a hub method: connection id, method, arguments.</summary>
        public event Action<string, string, JsonArray> Invoked;

        public int ConnectionCount => _connections.Count;

        public void Map(IEndpointRouteBuilder app)
        {
            var group = app.MapGroup(_prefix + "/signalr");
            group.AddEndpointFilter(async (context, next) =>
                _state.IsAuthorized(context.HttpContext.Request) ? await next(context) : Results.Unauthorized());
            group.MapGet("negotiate", (HttpRequest request) =>
            {
                // The connection token equals the connection id here, while the ASP.NET SignalR 2
                // server hands out a protected token that carries the id and the user name.
                var id = Guid.NewGuid().ToString("N");
                _connections[id] = new Connection { Id = id };
                // WebSockets are never offered here, while ASP.NET SignalR 2 offers them wherever
                // the host supports them.
                return Results.Json(new Dictionary<string, object>
                {
                    ["Url"] = _prefix + "/signalr",
                    ["ConnectionToken"] = id,
                    ["ConnectionId"] = id,
                    ["KeepAliveTimeout"] = null,
                    ["DisconnectTimeout"] = 30.0,
                    ["ConnectionTimeout"] = 110.0,
                    ["TryWebSockets"] = false,
                    ["ProtocolVersion"] = request.Query["clientProtocol"].ToString(),
                    ["TransportConnectTimeout"] = 5.0,
                    ["LongPollDelay"] = 0.0
                }, ProtocolJson);
            });
            group.Map("connect", (HttpContext context) => Receive(context, true));
            group.Map("reconnect", (HttpContext context) => Receive(context, false));
            group.Map("poll", (HttpContext context) => Receive(context, false));
            group.Map("start", (HttpRequest request) =>
            {
                var connection = Find(request);
                if (connection == null)
                {
                    return Results.NotFound();
                }
                Started?.Invoke(connection.Id);
                return Results.Json(new { Response = "started" }, ProtocolJson);
            });
            group.Map("ping", () => Results.Json(new { Response = "pong" }, ProtocolJson));
            group.MapPost("send", async (HttpRequest request) =>
            {
                var connection = Find(request);
                if (connection == null)
                {
                    return Results.NotFound();
                }
                // The client posts "data=<invocation>" form-encoded, without a Content-Type header.
                var body = await new StreamReader(request.Body).ReadToEndAsync();
                var invocation = JsonNode.Parse(QueryHelpers.ParseQuery(body)["data"].ToString()).AsObject();
                Invoked?.Invoke(connection.Id, invocation["M"]?.GetValue<string>(), invocation["A"] as JsonArray ?? new JsonArray());
                return Results.Json(new { I = invocation["I"]?.ToString() }, ProtocolJson);
            });
            group.MapPost("abort", (HttpRequest request) =>
            {
                if (_connections.TryRemove(request.Query["connectionToken"].ToString(), out var connection))
                {
                    connection.Closed.Cancel();
                }
                return Results.Ok();
            });
        }

        /// <summary>Queues a hub message for every connected client of this hub.</summary>
        public void Push(string method, params object[] args)
        {
            foreach (var id in _connections.Keys)
            {
                PushTo(id, method, args);
            }
        }

        /// <summary>Queues a hub message for one connection.</summary>
        public void PushTo(string connectionId, string method, params object[] args)
        {
            if (_connections.TryGetValue(connectionId, out var connection))
            {
                var message = new JsonObject
                {
                    ["H"] = "clientHub",
                    ["M"] = method,
                    ["A"] = JsonSerializer.SerializeToNode(args, ArgsJson)
                };
                connection.Queue.Writer.TryWrite(message.ToJsonString());
            }
        }

        /// <summary>Ends every connection of this hub, as a dropped server would.</summary>
        public void DropAll()
        {
            foreach (var id in _connections.Keys)
            {
                if (_connections.TryRemove(id, out var connection))
                {
                    connection.Closed.Cancel();
                }
            }
        }

        private Connection Find(HttpRequest request)
        {
            _connections.TryGetValue(request.Query["connectionToken"].ToString(), out var connection);
            return connection;
        }

        private async Task Receive(HttpContext context, bool initialize)
        {
            var connection = Find(context.Request);
            if (connection == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            using var cancel = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted,
                connection.Closed.Token, _state.Stopping);
            var response = context.Response;
            if (context.Request.Query["transport"] == "serverSentEvents")
            {
                response.ContentType = "text/event-stream";
                await WriteEvent(response, "initialized", cancel.Token);
                if (initialize)
                {
                    await WriteEvent(response, Envelope(connection, new List<string>(), true), cancel.Token);
                }
                try
                {
                    while (true)
                    {
                        var messages = await Take(connection, Timeout.InfiniteTimeSpan, cancel.Token);
                        await WriteEvent(response, Envelope(connection, messages, false), cancel.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                    // A client that closed its event stream has left.
                    if (context.RequestAborted.IsCancellationRequested)
                    {
                        _connections.TryRemove(connection.Id, out _);
                    }
                }
                return;
            }

            var batch = new List<string>();
            if (!initialize)
            {
                try
                {
                    // A poll with no messages returns after 5 seconds, although negotiate
                    // advertises a connection timeout of 110; ASP.NET SignalR 2 holds a long poll
                    // open up to that connection timeout.
                    batch = await Take(connection, TimeSpan.FromSeconds(5), cancel.Token);
                }
                catch (OperationCanceledException)
                {
                }
            }
            response.ContentType = "application/json; charset=utf-8";
            await response.WriteAsync(Envelope(connection, batch, initialize));
        }

        private static async Task<List<string>> Take(Connection connection, TimeSpan wait, CancellationToken token)
        {
            var messages = new List<string>();
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            if (wait != Timeout.InfiniteTimeSpan)
            {
                timeout.CancelAfter(wait);
            }
            try
            {
                messages.Add(await connection.Queue.Reader.ReadAsync(timeout.Token));
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                return messages;
            }
            while (connection.Queue.Reader.TryRead(out var more))
            {
                messages.Add(more);
            }
            return messages;
        }

        private static string Envelope(Connection connection, List<string> messages, bool initialize)
        {
            var cursor = Interlocked.Add(ref connection.Cursor, messages.Count);
            var text = new StringBuilder("{\"C\":\"").Append(cursor).Append('"');
            if (initialize)
            {
                text.Append(",\"S\":1");
            }
            return text.Append(",\"M\":[").Append(string.Join(",", messages)).Append("]}").ToString();
        }

        private static async Task WriteEvent(HttpResponse response, string data, CancellationToken token)
        {
            await response.WriteAsync("data: " + data + "\n\n", token);
            await response.Body.FlushAsync(token);
        }
    }
}
