/*
 * Data shapes that System.Text.Json maps to and from API answers, matching property names to JSON
 * keys case-sensitively by default. EpisodeResponse types its data as a list of episodes, while
 * ApiResponse keeps data as raw JSON for the caller to parse later.
 */
using System.Text.Json.Serialization;

namespace fyyd;

public class EpisodeResponse
{
    public int status { get; set; }
    public string msg { get; set; }
    public List<Episode> data { get; set; }
}

public class ApiResponse
{
    public int status { get; set; }
    public string msg { get; set; }
    /// <summary>
    /// Raw JSON, so GetAccountInfo and the transcribe helpers can choose the target type after
    /// checking status.
    /// </summary>
    public System.Text.Json.JsonDocument data { get; set; }
}

public class ApiError
{
    public string msg { get; set; }
    public string trace { get; set; }
}

public class Transcribe
{
    public int ID { get; set; }
    public string URL { get; set; }
    public string TOKEN { get; set; }
    public string LANG { get; set; }
    public int DURATION { get; set; }
    public string TITLE { get; set; }
    /// <summary>
    /// The ignored members are client-side state, never read from or written to JSON.
    /// </summary>
    [JsonIgnore]
    public string STATUS { get; set; }
    [JsonIgnore]
    public double? Progress { get; set; }
    [JsonIgnore]
    public System.Diagnostics.Stopwatch Stopwatch { get; set; }
}

public class User
{
    public string nick { get; set; }
    public int id { get; set; }
    public string fullname { get; set; }
    public string bio { get; set; }
    public string url { get; set; }
    public string layoutImageURL { get; set; }
    public string thumbImageURL { get; set; }
    public string microImageURL { get; set; }
}
