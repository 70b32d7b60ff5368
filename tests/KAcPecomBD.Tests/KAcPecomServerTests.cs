using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using KAcPecomBD;
using Midas;
using Xunit;

public class KAcPecomServerTests
{
    static readonly int Port = AppServer.Program.Start(0);
    const string Inactivity = "El tiempo de inactividad ha sido superado";

    static KAcPecom Connect(int port, string user = "tester")
    {
        KAcPecom k = new KAcPecom();
        k.Set_Appserver("localhost", port.ToString());
        k.ProgramLogin(new object[] { user, "secret" }, out _, out _);
        return k;
    }

    static object[] Sql(KAcPecom k, params object[] input)
    {
        Assert.Equal(0, k.EjecutarSQL(input, out object rows, out string error));
        Assert.Equal("", error);
        return (object[])rows;
    }

    [Fact]
    public void LoginCarriesTheUser()
    {
        // A private server, so the final connection count sees only this test's sessions.
        int port = AppServer.Program.Start(0);
        KAcPecom k = new KAcPecom();
        k.Set_Appserver("localhost", port.ToString());
        Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "x" }, out object data, out string error));
        Assert.Equal(new object[] { "ana" }, data);
        // Reconnecting the same object must leave one established client connection, not the old
        // one beside the new.
        k.Set_Appserver("localhost", port.ToString());
        Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "x" }, out _, out _));
        Assert.Single(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
    }

    [Fact]
    public void EjecutarSQLRunsWithParameters()
    {
        using KAcPecom k = Connect(Port);
        Sql(k, "CREATE TABLE t_sql (id INTEGER, name TEXT)");
        Sql(k, "INSERT INTO t_sql VALUES (@p1, @p2), (@p3, @p4)", 1, "a", 2, null);
        Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, null } }, Sql(k, "SELECT * FROM t_sql"));
    }

    [Fact]
    public void ProviderNamesListTheTable()
    {
        using KAcPecom k = Connect(Port);
        Sql(k, "CREATE TABLE t_prov (id INTEGER)");
        Assert.Contains("t_prov", ((string)k.AS_GetProviderNames()).Split(','));
    }

    [Fact]
    public void GetRecordsHonoursCount()
    {
        using KAcPecom k = Connect(Port);
        IAppServer server = k;
        Sql(k, "CREATE TABLE t_rec (id INTEGER); INSERT INTO t_rec VALUES (1), (2), (3)");
        object p = DBNull.Value, owner = null;
        Assert.Equal(3, ((object[])server.AS_GetRecords("t_rec", -1, out int all, 0, "", ref p, ref owner)).Length);
        Assert.Equal(3, all);
        // Count 2 keeps the first two rows and some reports 2; a null CommandText reads the whole
        // table just as an empty one does.
        object[] two = (object[])server.AS_GetRecords("t_rec", 2, out int some, 0, null, ref p, ref owner);
        Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, two);
        Assert.Equal(2, some);
    }

    [Fact]
    public void ApplyUpdatesStoresTheDelta()
    {
        using KAcPecom k = Connect(Port);
        Sql(k, "CREATE TABLE t_upd (id INTEGER, name TEXT)");
        object owner = null;
        object result = k.AS_ApplyUpdates("t_upd", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, 0, out int errors, ref owner);
        Assert.Equal(DBNull.Value, result);
        Assert.Equal(0, errors);
        Assert.Equal(2, Sql(k, "SELECT * FROM t_upd").Length);
    }

    [Fact]
    public void ExecuteBindsParams()
    {
        using KAcPecom k = Connect(Port);
        Sql(k, "CREATE TABLE t_exec (id INTEGER)");
        object p = new object[] { 7 }, owner = null;
        k.AS_Execute("t_exec", "INSERT INTO t_exec VALUES (@p1)", ref p, ref owner);
        Assert.Equal(new object[] { new object[] { 7L } }, Sql(k, "SELECT id FROM t_exec"));
    }

    [Fact]
    public void RowRequestReturnsTheRow()
    {
        using KAcPecom k = Connect(Port);
        Sql(k, "CREATE TABLE t_row (id INTEGER, name TEXT); INSERT INTO t_row VALUES (1, 'a'), (2, 'b')");
        object owner = null;
        // Row 2 is the SQLite rowid, so the second inserted row returns as one flat object array.
        Assert.Equal(new object[] { 2L, "b" }, k.AS_RowRequest("t_row", 2, 0, ref owner));
    }

    [Fact]
    public void GetParamsListsTheColumns()
    {
        using KAcPecom k = Connect(Port);
        Sql(k, "CREATE TABLE t_params (id INTEGER, name TEXT)");
        object owner = null;
        Assert.Equal(new object[] { "id", "name" }, k.AS_GetParams("t_params", ref owner));
    }

    [Fact]
    public void DataRequestAndGenericEchoTheInput()
    {
        using KAcPecom k = Connect(Port);
        Assert.Equal(new object[] { 1, "a" }, k.AS_DataRequest("p", new object[] { 1, "a" }));
        // Generic echoes its input into output and returns its length, 2.
        Assert.Equal(2, k.Generic(new object[] { 1, "a" }, out object output));
        Assert.Equal(new object[] { 1, "a" }, output);
    }

    [Fact]
    public void ServerDateIsNow()
    {
        using KAcPecom k = Connect(Port);
        Assert.InRange(k.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ProgramPathsAndRmt()
    {
        using KAcPecom k = Connect(Port);
        k.BuscarPathProgramaArreglo(new object[] { "NOM", "CON" }, "-x", "A", "tester", out object paths);
        // Each code becomes the code plus ".exe " plus the parameters; GenerarRMT returns the
        // input's length, 3.
        Assert.Equal(new object[] { "NOM.exe -x", "CON.exe -x" }, paths);
        Assert.Equal(3, k.GenerarRMT(new object[] { 1, 2, 3 }));
    }

    [Fact]
    public void CompanyAndExitsNeedALogin()
    {
        using KAcPecom k = Connect(Port);
        k.AsignaEmpresa(new object[] { "E01" });
        k.ActualizarSalidas("NOM");
        KAcPecom anonymous = new KAcPecom();
        anonymous.Set_Appserver("localhost", Port.ToString());
        Assert.Contains("not logged in", Assert.Throws<COMException>(() => anonymous.AsignaEmpresa(new object[] { "E01" })).Message);
        Assert.Contains("not logged in", Assert.Throws<COMException>(() => anonymous.ActualizarSalidas("NOM")).Message);
    }

    [Fact]
    public void DisposedChannelIsComException()
    {
        KAcPecom k = Connect(Port);
        k.Dispose();
        // Dispose closes the channel, and the later call's COMException message names the
        // ObjectDisposedException and the ServiceChannel.
        string message = Assert.Throws<COMException>(() => k.BuscarFechaServidor()).Message;
        Assert.Contains("ObjectDisposedException", message);
        Assert.Contains("ServiceChannel", message);
    }

    [Fact]
    public void IdleSessionReconnectsWithTheReplayedLogin()
    {
        KAcPecom k = Connect(AppServer.Program.Start(0, 1));
        Thread.Sleep(2500);
        // Both calls succeed, on a session the client reopens by replaying the earlier login.
        Assert.IsType<string>(k.AS_GetProviderNames());
        Sql(k, "SELECT 1");
    }

    [Fact]
    public void IdleSessionFailsWhereNoReconnect()
    {
        KAcPecom k = Connect(AppServer.Program.Start(0, 1));
        Thread.Sleep(2500);
        object p = null, owner = null;
        // AS_Execute surfaces the channel's premature-shutdown error, while Generic and
        // BuscarFechaServidor report the inactivity text.
        Assert.Contains("premature session shutdown", Assert.Throws<COMException>(() => k.AS_Execute("t", "SELECT 1", ref p, ref owner)).Message);
        Assert.Contains(Inactivity, Assert.Throws<COMException>(() => k.Generic(new object[] { 1 }, out _)).Message);
        Assert.Contains(Inactivity, Assert.Throws<COMException>(() => k.BuscarFechaServidor()).Message);
    }

    [Fact]
    public void RefusedReplayedLoginIsComException()
    {
        KAcPecom k = Connect(AppServer.Program.Start(0, 1));
        // This refused login is the one replayed after the idle drop, so the replay is refused too
        // and its reason becomes the COMException message.
        Assert.Equal(1, k.ProgramLogin(new object[] { "", "" }, out _, out string reason));
        Thread.Sleep(2500);
        Assert.Equal(reason, Assert.Throws<COMException>(() => k.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _)).Message);
    }

    [Fact]
    public void FaultIsComExceptionWithItsMessage()
    {
        using KAcPecom k = Connect(Port);
        object p = null, owner = null;
        // SQLite's syntax error comes back as a fault whose text the COMException carries.
        Assert.Contains("syntax error", Assert.Throws<COMException>(() => k.AS_Execute("t", "SELEC 1", ref p, ref owner)).Message);
    }

    [Fact]
    public void InputsAreNormalised()
    {
        using KAcPecom k = Connect(Port);
        IAppServer server = k;
        object p = DBNull.Value, owner = null;
        // A DBNull Params binds @p1 as an empty string, and in both calls p comes back as ""
        // whatever was sent.
        Assert.Equal(new object[] { new object[] { "" } }, server.AS_GetRecords("t", -1, out _, 0, "SELECT @p1", ref p, ref owner));
        Assert.Equal("", p);
        p = 5;
        Assert.Equal(new object[] { new object[] { 5L } }, server.AS_GetRecords("t", -1, out _, 0, "SELECT @p1", ref p, ref owner));
        Assert.Equal("", p);
        // DBNull Data becomes an array holding one empty string; a bare string throws
        // InvalidCastException itself rather than a COMException.
        Assert.Equal(new object[] { "" }, k.AS_DataRequest("p", DBNull.Value));
        Assert.Throws<InvalidCastException>(() => k.AS_DataRequest("p", "x"));
        Assert.Throws<COMException>(() => k.ProgramLogin("tester", out _, out _));
    }
}
