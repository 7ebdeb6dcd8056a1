/*
 * Wraps a remote JSON API in blocking static calls that go through InvokeApi, which builds a new
 * HttpClient for each request, sets a JSON Accept header, a User-Agent and an optional bearer
 * token, and returns the raw response text. The typed helpers turn that text into the DTOs. A
 * failed GET comes back as an ApiResponse with status 0, so the helpers must cope with an error
 * object where they expect data. The only shared state is the settable BaseAddress, which the API
 * helpers read on every call. The two download helpers do not use the API.
 */
using System.Net.Http.Headers;
using System.Text.Json;

namespace fyyd;

public static class Api
{
    /// <summary>
    /// Only these two verbs are handled; any other value cast to this enum reaches the default
    /// branch of InvokeApi and throws.
    /// </summary>
    public enum eMethode 
    {
        GET = 0,
        POST = 1
    }

    /// <summary>
    /// Relative endpoints are resolved against this value, so keep the trailing slash: without it,
    /// URI resolution replaces the last path segment instead of appending to it.
    /// </summary>
    public static string BaseAddress { get; set; } = "https://api.fyyd.de/0.2/";

    public static string InvokeApi(eMethode Methode, string Endpoint)
    {
        return InvokeApi(Methode, Endpoint, new string[] { }, null, null, BaseAddress);
    }

    public static string InvokeApi(eMethode Methode, string Endpoint, string[] Parameters)
    {
        return InvokeApi(Methode, Endpoint, Parameters, null, null, BaseAddress);
    }


    #region "public static string InvokeApi(eMethode Methode, string Endpoint, string[] Parameters, string? Token, string? PostContent, string? BaseAddress)"
    /// <summary>
    /// Send a Http Request to the API
    /// </summary>
    /// <param name="Methode">HTTP method to use</param>
    /// <param name="Endpoint">endpoint relative to the base address</param>
    /// <param name="Parameters">query parameters, each as name=value</param>
    /// <param name="Token">optional bearer token</param>
    /// <param name="PostContent">form-encoded body for POST requests</param>
    /// <returns>the response text</returns>
    public static string InvokeApi(eMethode Methode, string Endpoint, string[] Parameters, string? Token, string? PostContent, string? BaseAddress = "https://api.fyyd.de/0.2/")
    {
        var Result = "";
        // Null is accepted here, and the helpers that pass null Parameters rely on it.
        if (Parameters != null && Parameters.Length > 0)
        {
            // Appends with '&' if the endpoint already has a query: "episode?episode_id=5" with
            // ["a=1","b=2"] becomes "episode?episode_id=5&a=1&b=2", while "episode/latest" becomes
            // "episode/latest?a=1&b=2".
            Endpoint += (Endpoint.Contains('?') ? "&" : "?") + string.Join("&", Parameters);
        }
        using (var Handler = new HttpClientHandler())
        {
            using (var Client = new HttpClient(Handler))
            {
                // This is the parameter, which shadows the static property; a null value makes the
                // Uri constructor throw.
                Client.BaseAddress = new Uri(BaseAddress);
                Client.DefaultRequestHeaders.Accept.Clear();
                Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                Client.DefaultRequestHeaders.Add("User-Agent", "Fyyd.NET Client v0.1");
                // A null or empty token sends no Authorization header at all.
                if (!string.IsNullOrEmpty(Token))
                {
                    Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                }

                switch (Methode)
                {
                    case eMethode.GET:
                        try
                        {
                            // Blocks on the task. GetStringAsync throws on a non-success status,
                            // so HTTP errors also land in the catch, and .Result wraps them in
                            // AggregateException, so ex.Message is the wrapper's message.
                            Result = Client.GetStringAsync(Endpoint).Result;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.StackTrace);
                            // Builds the same envelope shape the server uses, with status 0, so
                            // callers can parse failures like normal answers.
                            var obj = new fyyd.ApiResponse
                            {
                                status = 0,
                                msg = "error",
                               
                            };
                            var errorContent = JsonSerializer.Serialize<fyyd.ApiError>(new ApiError
                            {
                                msg = ex.Message,
                                trace = ex.StackTrace,
                            });
                            // The ApiError is serialized and parsed again only because data is
                            // typed as JsonDocument.
                            obj.data = JsonDocument.Parse(errorContent);
                            Result = JsonSerializer.Serialize<fyyd.ApiResponse>(obj);
                        }
                        break;

                    case eMethode.POST:
                        // Unlike GET, this branch has no try, so network failures propagate to the
                        // caller, and the response body is returned whatever the status code.
                        var content = new StringContent(PostContent);
                        // Clearing first removes the text/plain type that StringContent sets by
                        // default, so only the form type is sent.
                        content.Headers.Clear();
                        content.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                        


                        Result = Client.PostAsync(Endpoint, content).Result.Content.ReadAsStringAsync().Result;
                        
                        break;

                    default:
                        throw new NotImplementedException();
                }

                return Result;
            }
        }
    }
    #endregion

    /// <summary>
    /// get Latest Episode of Provider
    /// </summary>
    public static EpisodeResponse GetEpisodeLatest()
    {
        var rt = Api.InvokeApi(Api.eMethode.GET, "episode/latest");

        try
        {
            // Deserialize returns null when the body is the JSON literal null; an empty response
            // is returned then.
            return JsonSerializer.Deserialize<EpisodeResponse>(rt) ?? new EpisodeResponse();
        }
        catch (JsonException)
        {
            // The error envelope's data is an object, not a list, so it cannot fill List<Episode>;
            // deserialization throws and only status and msg are kept.
            return ErrorEpisodeResponse(rt);
        }
    }

    // an error answer holds no episodes in data: keep its status and msg
    static EpisodeResponse ErrorEpisodeResponse(string rt)
    {
        // Assumes rt has the envelope shape; its data is dropped.
        var Error = JsonSerializer.Deserialize<ApiResponse>(rt);
        return new EpisodeResponse { status = Error.status, msg = Error.msg };
    }

    public static EpisodeResponse GetEpisode(int EpisodeId)
    {
        // The id travels in the endpoint itself, so EpisodeId 42 requests "episode?episode_id=42"
        // and no Parameters are added.
        var rt = Api.InvokeApi(Api.eMethode.GET, "episode?episode_id="+EpisodeId.ToString());
        // An empty body yields a blank response with status 0 and null data.
        if (!string.IsNullOrEmpty(rt))
        {
            try
            {
                return JsonSerializer.Deserialize<EpisodeResponse>(rt);
            }
            catch (JsonException)
            {
                return ErrorEpisodeResponse(rt);
            }
        }
        else
        {
            return new EpisodeResponse();
        }
    }

    public static ApiResponse GetApiResponse(string EndPoint, string Token)
    {
        var rt = Api.InvokeApi(Api.eMethode.GET, EndPoint, null, Token, null, BaseAddress);
        var obj = new fyyd.ApiResponse();

        try
        {
            // If parsing throws, obj stays the empty response with status 0; a literal null body
            // makes it null, which GetAccountInfo checks.
            obj = JsonSerializer.Deserialize<fyyd.ApiResponse>(rt);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.StackTrace);
        }
        return obj;
    }

    public static User GetAccountInfo(string Token)
    {
        var Response = GetApiResponse("account/info", Token);
        var obj = new User();

        if(Response != null)
        {
            // Only status 1 counts as success; any other answer returns an empty User.
            if(Response.status == 1)
            {
                obj = JsonSerializer.Deserialize<fyyd.User>(Response.data);
            }
        }

        return obj;
    }

    public static Transcribe TranscribeNext(string Token)
    {
        var Response = new fyyd.Transcribe();
        // The empty post content is ignored because the call is a GET.
        var rt = Api.InvokeApi(Api.eMethode.GET, "transcribe/next", null, Token, "", BaseAddress);
        var obj = new fyyd.ApiResponse();
        
        if (!string.IsNullOrEmpty(rt))
        {    
            obj = JsonSerializer.Deserialize<fyyd.ApiResponse>(rt);
        }
        
        try
        {
            // A non-1 status is thrown so that one catch handles it together with missing data and
            // shape mismatches, all marking STATUS "error" on an empty Transcribe.
            if (obj.status != 1)
                throw new InvalidOperationException(obj.msg);
            // The data element is turned back into JSON text and parsed as Transcribe.
            Response = JsonSerializer.Deserialize<fyyd.Transcribe>(obj.data.RootElement.ToString());
        }
        catch
        {
            Response.STATUS = "error"; 
        } 

        return Response;
    }

    public static Transcribe TranscribeTest(string Token)
    {
        var Response = new fyyd.Transcribe();
        // Same flow as TranscribeNext, only against the test endpoint.
        var rt = Api.InvokeApi(Api.eMethode.GET, "transcribe/test", null, Token, "", BaseAddress);
        var obj = new fyyd.ApiResponse();

        if (!string.IsNullOrEmpty(rt))
        {
            obj = JsonSerializer.Deserialize<fyyd.ApiResponse>(rt);
        }

        try
        {
            if (obj.status != 1)
                throw new InvalidOperationException(obj.msg);
            Response = JsonSerializer.Deserialize<fyyd.Transcribe>(obj.data.RootElement.ToString());
        }
        catch
        {
            Response.STATUS = "error";
        }

        return Response;
    }

    public static string TranscribeError(string Token, int EpisodeId, int Error)
    {
        // Sends a form body: Error 3 for EpisodeId 42 posts "error=3" to "transcribe/error/42";
        // the raw response text is returned unparsed.
        var Data = $"error={Error.ToString()}";
        return Api.InvokeApi(Api.eMethode.POST, "transcribe/error/" + EpisodeId.ToString(), null, Token, Data, BaseAddress);
    }

    public static void DownloadFile(string uri, string outputPath)
    {
            // Relative or malformed strings are rejected here, before any network access.
            if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri? uriResult))
                throw new InvalidOperationException("URI is invalid.");
            using (var client = new System.Net.WebClient())
            {
                client.DownloadFile(uri, outputPath);
            }
    
            Console.WriteLine("Test");
    }

    /// <summary>
    /// Extension method on HttpClient; the caller owns both the client and the destination stream,
    /// and neither is disposed here.
    /// </summary>
    public static async Task DownloadAsync(this HttpClient client, string requestUri, Stream destination, IProgress<float>? progress = null, CancellationToken cancellationToken = default)
        {
            // Get the http headers first to examine the content length
            using var response = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            // Throws on a non-success status before anything is written to the destination.
            response.EnsureSuccessStatusCode();

            var contentLength = response.Content.Headers.ContentLength;

            using var download = await response.Content.ReadAsStreamAsync(cancellationToken);

            // Ignore progress reporting when no progress reporter was 
            // passed or when the content length is unknown
            if (progress is null || !contentLength.HasValue)
            {
                await download.CopyToAsync(destination, cancellationToken);
                return;
            }

            // Both paths copy the whole stream the same way; the reporter only receives 1, once
            // the copy has finished.
            await download.CopyToAsync(destination, cancellationToken);
            progress.Report(1);
        }
}
