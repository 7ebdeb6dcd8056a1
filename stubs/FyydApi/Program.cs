// A stand-in for the fyyd API server (api.fyyd.de/0.2/), for the tests and the example:
// it answers the calls of the fyyd client from the data in data.json.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FyydApi;

public static class Server
{
    public static Task Main(string[] args) => Create(args).RunAsync();

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
        var Episodes = Data["episodes"]!.AsArray().Select(Episode => Episode!).ToList();
        var Waiting = Data["transcribe"]!.AsArray().Select(Job => Job!).ToList();
        var Errors = new Dictionary<int, string?>(); // handed-out jobs by episode id, with their error code
        var Plain = new JsonSerializerOptions(); // names as given: no camel case

        IResult Answer(int status, string msg, object? data, int StatusCode = 200) =>
            Results.Json(new { status, msg, data }, Plain, statusCode: StatusCode);
        bool Authorized(HttpRequest Request) => Request.Headers.Authorization == $"Bearer {Data["token"]}";
        IResult NotAuthorized() => Answer(0, "not authorized!", null, 401);
        JsonNode? Find(int Id) => Episodes.FirstOrDefault(Episode => (int)Episode["id"]! == Id);
        string Audio(HttpRequest Request, int Id) => $"{Request.Scheme}://{Request.Host}/audio/{Id}.mp3";
        JsonNode WithEnclosure(HttpRequest Request, JsonNode Episode)
        {
            var Copy = Episode.DeepClone();
            Copy["enclosure"] = Audio(Request, (int)Episode["id"]!);
            return Copy;
        }
        IResult Job(HttpRequest Request, bool HandOut)
        {
            if (!Authorized(Request)) return NotAuthorized();
            var Next = Waiting.FirstOrDefault(Job => !Errors.ContainsKey((int)Job["id"]!));
            if (Next is null) return Answer(0, "no episode waiting for transcription", null);
            var Id = (int)Next["id"]!;
            var Episode = Find(Id)!;
            if (HandOut) Errors[Id] = null;
            return Answer(1, "ok", new { ID = Id, URL = Audio(Request, Id), TOKEN = Guid.NewGuid().ToString("N"),
                LANG = (string?)Next["lang"], DURATION = (int)Episode["duration"]!, TITLE = (string?)Episode["title"] });
        }

        var Api = app.MapGroup("/0.2");
        Api.MapGet("/episode/latest", (HttpRequest Request) => Answer(1, "ok",
            Episodes.OrderByDescending(Episode => (string?)Episode["releaseDate"]).Select(Episode => WithEnclosure(Request, Episode))));
        Api.MapGet("/episode", (HttpRequest Request, int episode_id) => Find(episode_id) is { } Episode
            ? Answer(1, "ok", new[] { WithEnclosure(Request, Episode) })
            : Answer(0, $"episode {episode_id} not found", Array.Empty<object>()));
        Api.MapGet("/account/info", (HttpRequest Request) => Authorized(Request) ? Answer(1, "ok", Data["user"]) : NotAuthorized());
        Api.MapGet("/transcribe/next", (HttpRequest Request) => Job(Request, true));
        Api.MapGet("/transcribe/test", (HttpRequest Request) => Job(Request, false));
        Api.MapPost("/transcribe/error/{id:int}", async (HttpRequest Request, int id) =>
        {
            if (!Authorized(Request)) return NotAuthorized();
            if (!Errors.ContainsKey(id)) return Answer(0, $"episode {id} was not handed out", null);
            Errors[id] = (await Request.ReadFormAsync())["error"];
            return Answer(1, "ok", new { id, error = Errors[id] });
        });
        // Audio here is a zero-filled body whose length is the episode's filesize from data.json,
        // whereas the real fyyd API hands out enclosure URLs on the podcasts' own hosts, which
        // serve the actual audio.
        app.MapGet("/audio/{id:int}.mp3", (int id) => Find(id) is { } Episode
            ? Results.Bytes(new byte[(int)Episode["filesize"]!], "audio/mpeg")
            : Results.NotFound());
        return app;
    }
}
