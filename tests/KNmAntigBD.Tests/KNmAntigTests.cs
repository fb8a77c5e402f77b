using System.Net;
using System.Net.Sockets;
using KNmAntigBD;
using Xunit;

public class KNmAntigTests
{
    [Fact]
    public void LoginWithNoServerListeningFails()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var client = new KNmAntig();
        client.Set_Appserver("localhost", port.ToString());
        Assert.Equal(1, client.ProgramLogin(new object[] { "user", "pass" }, out _, out string error));
        Assert.Contains("Could not connect to net.tcp://localhost:" + port, error);
    }
}
