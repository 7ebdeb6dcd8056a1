using System.Net;
using Microsoft.AspNetCore.Builder;

namespace fyyd.Tests;

// Each test runs against a fresh stand-in of the fyyd API (stubs/FyydApi) on a free 127.0.0.1 port.
public sealed class StandInTests : IDisposable
{
    const string Token = "stand-in-token";
    /// <summary>
    /// Port 0 binds a free port, and Urls reports the real one only after StartAsync, so
    /// BaseAddress is set after the start.
    /// </summary>
    readonly WebApplication StandIn = FyydApi.Server.Create(["--urls", "http://127.0.0.1:0"]);

    public StandInTests()
    {
        StandIn.StartAsync().Wait();
        Api.BaseAddress = StandIn.Urls.First() + "/0.2/";
    }

    public void Dispose() => StandIn.StopAsync().Wait();

    [Fact]
    public void GetEpisodeLatestGivesEpisodesNewestFirst()
    {
        var Episodes = Api.GetEpisodeLatest().data;

        Assert.True(Episodes.Count >= 3);
        Assert.Equal(Episodes.OrderByDescending(Episode => Episode.releaseDate).Select(Episode => Episode.id), Episodes.Select(Episode => Episode.id));
        Assert.All(Episodes, Episode => Assert.False(string.IsNullOrEmpty(Episode.podcast.title)));
        Api.BaseAddress += "missing/";
        var Failed = Api.GetEpisodeLatest();
        Assert.Equal((0, "error"), (Failed.status, Failed.msg));
    }

    [Fact]
    public void GetEpisodeGivesTheAskedEpisode()
    {
        Assert.Equal(201, Api.GetEpisode(201).data.Single().id);
        var Unknown = Api.GetEpisode(9);
        Assert.Equal(0, Unknown.status);
        Assert.Empty(Unknown.data);
        Api.BaseAddress += "missing/";
        Assert.Equal("error", Api.GetEpisode(201).msg);
    }

    [Fact]
    public void InvokeApiSendsTheParameters()
    {
        Assert.Contains("\"id\":201", Api.InvokeApi(Api.eMethode.GET, "episode", ["episode_id=201"]));
    }

    [Fact]
    public void GetAccountInfoGivesTheTokensUser()
    {
        Assert.Equal("listener", Api.GetAccountInfo(Token).nick);
        // A wrong token gets a 401 with null data, so the user's fields stay null.
        Assert.Null(Api.GetAccountInfo("wrong").nick);
    }

    [Fact]
    public void TranscribeNextHandsOutWhatTestShows()
    {
        // Test does not record a hand-out, so it shows the same job that Next then takes: 101,
        // then 201, and after those two the queue counts as empty.
        var Test = Api.TranscribeTest(Token);
        var First = Api.TranscribeNext(Token);
        Assert.Equal((101, "de"), (First.ID, First.LANG));
        Assert.Equal(First.ID, Test.ID);
        Assert.Equal(201, Api.TranscribeNext(Token).ID);
        Assert.Equal("error", Api.TranscribeNext(Token).STATUS);
        Assert.Equal("error", Api.TranscribeTest("wrong").STATUS);
        Assert.Equal("error", Api.TranscribeNext("wrong").STATUS);
    }

    [Fact]
    public void TranscribeErrorAnswersForHandedOutJobsOnly()
    {
        var Job = Api.TranscribeNext(Token);
        Assert.Contains("\"status\":1", Api.TranscribeError(Token, Job.ID, 3));
        Assert.Contains("\"status\":0", Api.TranscribeError(Token, 201, 3));
    }

    [Fact]
    public void DownloadFileWritesTheEnclosure()
    {
        var Episode = Api.GetEpisode(102).data[0];
        var Target = Path.GetTempFileName();
        Api.DownloadFile(Episode.enclosure, Target);
        Assert.Equal(Episode.filesize, new FileInfo(Target).Length);
        Assert.Throws<WebException>(() => Api.DownloadFile(StandIn.Urls.First() + "/audio/9.mp3", Target));
        File.Delete(Target);
        Assert.Throws<InvalidOperationException>(() => Api.DownloadFile("audio/102.mp3", Target));
    }

    [Fact]
    public async Task DownloadAsyncFillsTheStreamAndReportsProgress()
    {
        var Episode = Api.GetEpisode(201).data[0];
        var Destination = new MemoryStream();
        var Progress = new Reports();
        await new HttpClient().DownloadAsync(Episode.enclosure, Destination, Progress);
        Assert.Equal(Episode.filesize, Destination.Length);
        // A successful download is expected to report progress exactly once, with the value 1.
        Assert.Equal([1f], Progress.Values);
        // ThrowsAny also accepts TaskCanceledException, which derives from
        // OperationCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new HttpClient().DownloadAsync(Episode.enclosure, new MemoryStream(), null, new CancellationToken(true)));
        await Assert.ThrowsAsync<HttpRequestException>(() => new HttpClient().DownloadAsync(StandIn.Urls.First() + "/audio/9.mp3", new MemoryStream()));
    }

    /// <summary>
    /// Records every reported value in order so that the test can compare the whole sequence.
    /// </summary>
    sealed class Reports : IProgress<float>
    {
        public List<float> Values { get; } = [];
        public void Report(float Value) => Values.Add(Value);
    }
}
