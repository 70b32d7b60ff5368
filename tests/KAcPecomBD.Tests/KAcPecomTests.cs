/*
 * Checks KAcPecom with no reachable server: a call before Set_Appserver throws COMException, while
 * a failed login returns 0, sets the output to 0 and names the net.tcp address in the error.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KAcPecomBD;
using Xunit;

public class KAcPecomTests
{
    [Fact]
    public void CallBeforeSetAppserverIsComException()
    {
        KAcPecom k = new KAcPecom();
        Assert.Throws<COMException>(() => k.AS_GetProviderNames());
    }

    [Fact]
    public void LoginWithNoServerReturnsZeroAndTheFailure()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        // Stopping the listener frees a port nothing listens on.
        l.Stop();
        KAcPecom k = new KAcPecom();
        k.Set_Appserver("localhost", port.ToString());
        int r = k.ProgramLogin(new object[] { "u", "p" }, out object o, out string e);
        Assert.Equal(0, r);
        Assert.Equal(0, o);
        Assert.Contains("net.tcp://localhost:" + port, e);
    }
}
