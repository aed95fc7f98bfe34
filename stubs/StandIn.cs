/*
 * Runs an in-process ASP.NET Core server that answers the token endpoint, two hubs and three REST
 * route groups from a CloudState built out of seed.json, which is read from the app's base
 * directory. Create registers that one CloudState as a singleton and maps the identity routes and
 * hubs. It then wraps each group in a filter that answers 401 unless CloudState.IsAuthorized
 * accepts the request. Finally Routes.MapAll lets each partial mapper add its routes. StartAsync
 * binds port 0 so the system picks a free port, which BaseUrl reads back from the server's address
 * feature. Coded gives a bodiless 400 whose X-FBox-Code header carries an error code.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace CloudStandIn
{
    /// <summary>The URL groups of the stand-in's three REST servers and its state.</summary>
    public sealed class Api
    {
        public CloudState State { get; init; }
        /// <summary>The app itself, for routes outside the three servers (the control route).</summary>
        public IEndpointRouteBuilder Root { get; init; }
        /// <summary>Main server REST: mainUrl/api/client/.</summary>
        public RouteGroupBuilder Main { get; init; }
        /// <summary>The boxes' comm server REST: /cs/api/ (the box hub is /cs/api/push).</summary>
        public RouteGroupBuilder Box { get; init; }
        /// <summary>History server REST: hdataServerUrl/api/.</summary>
        public RouteGroupBuilder History { get; init; }
    }

    public static partial class Routes
    {
        static partial void MapBoxes(Api api);
        static partial void MapMonitoring(Api api);
        static partial void MapWrites(Api api);
        static partial void MapAlarms(Api api);
        static partial void MapHistory(Api api);
        static partial void MapTags(Api api);
        static partial void MapDevices(Api api);
        static partial void MapControl(Api api);

        /// <summary>A 400 answer that carries an error code (an ErrorCode name or number) in X-FBox-Code.</summary>
        public static IResult Coded(string code)
        {
            return new CodedResult(code);
        }

        private sealed class CodedResult : IResult
        {
            private readonly string _code;

            public CodedResult(string code)
            {
                _code = code;
            }

            public Task ExecuteAsync(HttpContext httpContext)
            {
                httpContext.Response.StatusCode = 400;
                httpContext.Response.Headers["X-FBox-Code"] = _code;
                return Task.CompletedTask;
            }
        }

        public static void MapAll(Api api)
        {
            MapBoxes(api);
            MapMonitoring(api);
            MapWrites(api);
            MapAlarms(api);
            MapHistory(api);
            MapTags(api);
            MapDevices(api);
            MapControl(api);
        }
    }

    public static class StandIn
    {
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
            var state = new CloudState(seed);
            builder.Services.AddSingleton(state);
            var app = builder.Build();
            state.Stopping = app.Lifetime.ApplicationStopping;

            MapIdentity(app, state);
            state.MainHub.Map(app);
            state.BoxHub.Map(app);
            var api = new Api
            {
                State = state,
                Root = app,
                Main = Authorized(app.MapGroup("/api/client"), state),
                Box = Authorized(app.MapGroup("/cs/api"), state),
                History = Authorized(app.MapGroup("/api"), state)
            };
            Routes.MapAll(api);
            return app;
        }

        /// <summary>Starts the stand-in on a free 127.0.0.1 port; the base URL is its address.</summary>
        public static async Task<WebApplication> StartAsync()
        {
            var app = Create(new[] { "--urls", "http://127.0.0.1:0" });
            await app.StartAsync();
            return app;
        }

        public static string BaseUrl(this WebApplication app)
        {
            return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        public static CloudState State(this WebApplication app)
        {
            return app.Services.GetRequiredService<CloudState>();
        }

        private static RouteGroupBuilder Authorized(RouteGroupBuilder group, CloudState state)
        {
            group.AddEndpointFilter(async (context, next) =>
                state.IsAuthorized(context.HttpContext.Request) ? await next(context) : Results.Unauthorized());
            return group;
        }

        private static void MapIdentity(WebApplication app, CloudState state)
        {
            app.MapPost("/connect/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                string clientId = form["client_id"], secret = form["client_secret"];
                var header = request.Headers.Authorization.ToString();
                if (header.StartsWith("Basic "))
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
                    clientId = WebUtility.UrlDecode(pair[0]);
                    secret = WebUtility.UrlDecode(pair[1]);
                }
                if (!state.Seed["clients"].AsArray().Any(c => (string)c["id"] == clientId && (string)c["secret"] == secret))
                {
                    return Results.Json(new { error = "invalid_client" }, statusCode: 401);
                }

                string subject = null;
                var scope = form["scope"].ToString();
                switch (form["grant_type"].ToString())
                {
                    case "password":
                        var user = state.Seed["users"].AsArray().FirstOrDefault(u =>
                            (string)u["name"] == form["username"] && (string)u["password"] == form["password"]);
                        subject = user == null ? null : "user:" + user["name"];
                        break;
                    case "client_credentials":
                        subject = "client:" + clientId;
                        break;
                    case "refresh_token":
                        subject = state.RefreshSubject(form["refresh_token"]);
                        break;
                    default:
                        return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
                }
                if (subject == null)
                {
                    return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                }
                var accessToken = state.IssueToken(subject, scope.Contains("offline_access") || form["grant_type"] == "refresh_token", out var refreshToken);
                return Results.Json(new
                {
                    access_token = accessToken,
                    token_type = "Bearer",
                    expires_in = 3600,
                    refresh_token = refreshToken,
                    scope
                });
            });

            app.MapGet("/connect/userinfo", (HttpRequest request) =>
            {
                var subject = state.Subject(request);
                if (subject == null)
                {
                    return Results.Unauthorized();
                }
                var user = state.Seed["users"].AsArray().FirstOrDefault(u => "user:" + u["name"] == subject);
                if (user == null)
                {
                    return Results.Json(new { sub = subject });
                }
                return Results.Json(new { sub = (string)user["sub"], name = (string)user["name"], email = (string)user["email"] });
            });
        }
    }
}
