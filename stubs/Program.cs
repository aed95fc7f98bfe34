// Stand-in for the cloud that the ObbeNia client talks to: the identity server, the main
// server, the boxes' comm servers, the history server and their SignalR 2 hubs, all in one small
// program on 127.0.0.1. The real cloud commands the boxes and is not rebuilt here; this program
// answers the client's calls from an in-memory state seeded from seed.json and changed by the calls.
// Start: dotnet run --project stubs -- --urls http://127.0.0.1:5080
CloudStandIn.StandIn.Create(args).Run();
