/*
 * Checks that a request to a port where nothing listens comes back from GetApiResponse as status 0
 * with msg error instead of throwing, with the exception text carried in data.
 */
using System.Net;
using System.Net.Sockets;
using fyyd;

// Api.BaseAddress is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace fyyd.Tests;

public class ApiTests
{
    [Fact]
    public void GetApiResponseGivesErrorWhenNothingListens()
    {
        // Port 0 lets the system pick a free port, and stopping the listener at once leaves that
        // port closed, so the request is refused.
        var Listener = new TcpListener(IPAddress.Loopback, 0);
        Listener.Start();
        var Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
        Listener.Stop();
        Api.BaseAddress = $"http://127.0.0.1:{Port}/0.2/";

        var Response = Api.GetApiResponse("account/info", "token");

        Assert.Equal(0, Response.status);
        Assert.Equal("error", Response.msg);
        Assert.Contains("Connection refused", Response.data.RootElement.GetProperty("msg").GetString());
    }
}
