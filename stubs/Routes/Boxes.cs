namespace CloudStandIn
{
    /// <summary>Box groups and box registrations on the main server.</summary>
    public static partial class Routes
    {
        static partial void MapBoxes(Api api)
        {
            var state = api.State;

            api.Main.MapGet("boxgroup", (HttpRequest request) =>
            {
                lock (state)
                {
                    return Results.Json(state.Groups.Select(g => new
                    {
                        id = g.Id,
                        name = g.Name,
                        boxRegs = state.Boxes.Where(b => b.Registered && b.GroupId == g.Id).Select(b => state.Registration(b, request)).ToList()
                    }).ToList());
                }
            });

            api.Main.MapGet("box/reg/boxno/{boxNo}", (string boxNo, HttpRequest request) =>
            {
                var box = state.FindBox(boxNo);
                return box == null ? Results.NotFound() : Results.Json(state.Registration(box, request));
            });
        }
    }
}
