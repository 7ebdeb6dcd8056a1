// Shows a calling program using the fyyd library: dotnet run --project example -- BASEADDRESS TOKEN
using fyyd;

// Walks the client through one full round: it lists the latest episodes, fetches the first one
// again by id, shows the account, peeks at and then takes the next transcription job, downloads
// that job's audio to a temporary file and reports error code 1 for it. BaseAddress has to be set
// before any call.
Api.BaseAddress = args[0];
var Token = args[1];

var Latest = Api.GetEpisodeLatest().data;
foreach (var Episode in Latest)
{
    Console.WriteLine($"latest: {Episode.title} ({Episode.podcast.title})");
}
// Needs at least one latest episode, or indexing the list throws.
var One = Api.GetEpisode(Latest[0].id).data[0];
Console.WriteLine($"episode {One.id}: {One.title}, {One.duration} s, tags: {string.Join(", ", One.tags)}");
Console.WriteLine($"account: {Api.GetAccountInfo(Token).nick}");

var Test = Api.TranscribeTest(Token);
Console.WriteLine($"test job: {Test.ID} {Test.TITLE} ({Test.LANG})");
var Job = Api.TranscribeNext(Token);
// Both a wrong token and an empty queue come back as STATUS error.
if (Job.STATUS == "error")
{
    Console.WriteLine("no job waiting for transcription");
    return;
}
Console.WriteLine($"next job: {Job.ID} {Job.TITLE} ({Job.LANG}) at {Job.URL}");

var File = Path.Combine(Path.GetTempPath(), $"fyyd-{Job.ID}.mp3");
Api.DownloadFile(Job.URL, File);
Console.WriteLine($"downloaded {new FileInfo(File).Length} bytes to {File}");
Console.WriteLine($"error reported: {Api.TranscribeError(Token, Job.ID, 1)}");
