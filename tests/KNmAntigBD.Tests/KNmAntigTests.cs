/*
 * xUnit tests that check what KNmAntig returns or throws for each call, and what the host logged
 * as received by the server. xUnit builds a new instance for each test, so each test gets its own
 * host, database file and client. Dispose closes the client, stops the host and deletes the file,
 * in that order. The helpers build on each other: LoggedIn logs in as the host's user, WithTable
 * adds the Clientes table with two rows, and Records reads a whole table back. The calls writer
 * holds one line per dispatched operation, so tests can assert on arguments as the server saw
 * them, including ones the client converts on the way.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using KNmAntigBD;
using KNmAntigServer;
using Xunit;

// Each test goes through KNmAntig as the desktop program does, against the stand-in application
// server started in this process on a free loopback port with a fresh SQLite file.
public class KNmAntigTests : IDisposable
{
    /// <summary>
    /// Receives the host's log, which holds one line per call with the input arguments formatted,
    /// so tests can check what reached the server.
    /// </summary>
    readonly StringWriter calls = new StringWriter();
    /// <summary>
    /// GetTempFileName creates an empty file, which SQLite opens as a new, empty database.
    /// </summary>
    readonly string database = Path.GetTempFileName();
    readonly KNmAntigHost host;
    readonly KNmAntig client = new KNmAntig();
    /// <summary>
    /// This value is passed by ref as OwnerData to every provider call. It starts as null.
    /// </summary>
    object owner;

    /// <summary>
    /// xUnit uses this public constructor, which gives sessions a 600-second idle limit. The
    /// private constructor lets a test shorten that limit.
    /// </summary>
    public KNmAntigTests() : this(600) { }

    KNmAntigTests(int idleSeconds)
    {
        // Port 0 lets the system choose a free port, which is then read back through host.Port.
        host = new KNmAntigHost(0, "admin", "secreto", database, TimeSpan.FromSeconds(idleSeconds), calls);
        client.Set_Appserver("localhost", host.Port.ToString());
    }

    public void Dispose()
    {
        client.Dispose();
        host.Dispose();
        File.Delete(database);
    }

    KNmAntig LoggedIn()
    {
        Assert.Equal(0, client.ProgramLogin(new object[] { "admin", "secreto" }, out _, out _));
        return client;
    }

    /// <summary>
    /// Leaves the client logged in, with Clientes holding the rows (1, Ana) and (2, Luis).
    /// </summary>
    KNmAntig WithTable()
    {
        Assert.Equal(0, LoggedIn().EjecutarSQL(new object[] { "CREATE TABLE Clientes (Codigo INTEGER, Nombre TEXT)" }, out _, out _));
        client.AS_ApplyUpdates("Clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, -1, out _, ref owner);
        return client;
    }

    object[] Records(string provider)
    {
        object parameters = DBNull.Value;
        return (object[])client.AS_GetRecords(provider, -1, out _, 0, "", ref parameters, ref owner);
    }

    [Fact]
    public void LoginWithNoServerListeningFails()
    {
        // Binding to port 0 and stopping at once gives a port that was free and now has no
        // listener.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var client = new KNmAntig();
        client.Set_Appserver("localhost", port.ToString());
        // A connection failure is expected as return code 1 with the message in error, not as an
        // exception.
        Assert.Equal(1, client.ProgramLogin(new object[] { "user", "pass" }, out _, out string error));
        Assert.Contains("Could not connect to net.tcp://localhost:" + port, error);
    }

    [Fact]
    public void LoginChecksUserAndPassword()
    {
        Assert.Equal(0, client.ProgramLogin(new object[] { "admin", "secreto" }, out object user, out _));
        Assert.Equal(new object[] { "admin" }, user);
        Assert.Equal(1, client.ProgramLogin(new object[] { "admin", "otra" }, out _, out string error));
        Assert.Equal("Usuario o clave no válidos", error);
    }

    [Fact]
    public void EjecutarSQLRunsStatementsWithBoundValues()
    {
        LoggedIn().EjecutarSQL(new object[] { "CREATE TABLE T (A INTEGER, B TEXT)" }, out _, out _);
        client.EjecutarSQL(new object[] { "INSERT INTO T VALUES (@p0, @p1), (@p2, @p3)", 1, "uno", 2, "dos" }, out _, out _);
        // The values after the SQL text are bound in order as @p0, @p1 and so on, so here @p0 is
        // 0.
        Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT B FROM T WHERE A > @p0 ORDER BY A", 0 }, out object rows, out string error));
        Assert.Equal(new object[] { new object[] { "uno" }, new object[] { "dos" } }, rows);
        Assert.Equal("", error);
        // An SQL error is expected as return code 1 with SQLite's message, not as an exception.
        Assert.Equal(1, client.EjecutarSQL(new object[] { "SELEC 1" }, out _, out error));
        Assert.Contains("syntax error", error);
    }

    [Fact]
    public void ProviderNamesAreTheTables()
    {
        WithTable().EjecutarSQL(new object[] { "CREATE TABLE Ventas (Id INTEGER)" }, out _, out _);
        // Names come back sorted, because the service orders the rows of sqlite_master by name.
        Assert.Equal(new object[] { "Clientes", "Ventas" }, client.AS_GetProviderNames());
    }

    [Fact]
    public void ApplyUpdatesInsertsTheRows()
    {
        LoggedIn().EjecutarSQL(new object[] { "CREATE TABLE Clientes (Codigo INTEGER, Nombre TEXT)" }, out _, out _);
        object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
        // The service returns null when every row was inserted, and the test expects the client to
        // hand that back as DBNull.Value.
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Clientes", delta, -1, out int errors, ref owner));
        Assert.Equal(0, errors);
        Assert.Equal(2, Records("Clientes").Length);
    }

    [Fact]
    public void GetRecordsReturnsRowsUpToCount()
    {
        WithTable();
        // INTEGER columns come back as long (1L), because SQLite reads them as 64-bit values.
        Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } }, Records("Clientes"));
        object parameters = DBNull.Value;
        Assert.Single((object[])client.AS_GetRecords("Clientes", 1, out int one, 0, "", ref parameters, ref owner));
        Assert.Equal(1, one);
        // The log shows that DBNull Params arrived as [""] and OwnerData as null. The ref value
        // then comes back as an empty string.
        Assert.Contains("AS_GetRecords(\"Clientes\", 1, 0, \"\", [\"\"], null)", calls.ToString());
        Assert.Equal("", parameters);
    }

    [Fact]
    public void GetParamsAndRowRequestReadTheProviderTable()
    {
        Assert.Equal(new object[] { "Codigo", "Nombre" }, WithTable().AS_GetParams("Clientes", ref owner));
        // RowRequest matches on the text of the first column, so the int 2 finds the row whose
        // Codigo is 2L.
        Assert.Equal(new object[] { 2L, "Luis" }, client.AS_RowRequest("Clientes", 2, 0, ref owner));
    }

    [Fact]
    public void ExecuteRunsTheCommandWithItsParams()
    {
        object key = 1;
        // A single value that is not an array is bound as @p0.
        WithTable().AS_Execute("Clientes", "DELETE FROM Clientes WHERE Codigo = @p0", ref key, ref owner);
        Assert.Null(client.AS_RowRequest("Clientes", 1, 0, ref owner));
    }

    [Fact]
    public void DataRequestAndGenericSendDBNullAsAnEmptyString()
    {
        Assert.Equal(new object[] { "a", 1 }, LoggedIn().AS_DataRequest("Clientes", new object[] { "a", 1 }));
        // DBNull.Value is expected to reach the server as a one-element array holding an empty
        // string, which is also why Generic counts 1 below.
        Assert.Equal(new object[] { "" }, client.AS_DataRequest("Clientes", DBNull.Value));
        Assert.Equal(2, client.Generic(new object[] { "a", 1 }, out object echo));
        Assert.Equal(new object[] { "a", 1 }, echo);
        Assert.Equal(1, client.Generic(DBNull.Value, out echo));
        Assert.Equal(new object[] { "" }, echo);
    }

    [Fact]
    public void ServerDateIsNow()
    {
        // The host and the test share a clock, so a minute either way leaves room for slow runs.
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ProgramMembersReachTheServerWithTheirArguments()
    {
        LoggedIn().ActualizarSalidas("P01");
        client.AsignaEmpresa(new object[] { "E1" });
        Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
        client.BuscarPathProgramaArreglo(new object[] { "nom", "con" }, "/x", "A", "admin", out object paths);
        Assert.Equal(new object[] { "nom.exe /x", "con.exe /x" }, paths);
        // Out parameters are left out of the logged arguments, which is why
        // BuscarPathProgramaArreglo shows only four.
        Assert.Contains("ActualizarSalidas(\"P01\")", calls.ToString());
        Assert.Contains("AsignaEmpresa([\"E1\"])", calls.ToString());
        Assert.Contains("GenerarRMT([1, 2, 3])", calls.ToString());
        Assert.Contains("BuscarPathProgramaArreglo([\"nom\", \"con\"], \"/x\", \"A\", \"admin\")", calls.ToString());
    }

    [Fact]
    public void DisposeEndsTheSession()
    {
        LoggedIn().Dispose();
        // Any call after Dispose is expected to throw COMException.
        Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { 1 }));
    }

    [Fact]
    public void ServerFaultsBecomeCOMExceptions()
    {
        // Before login, the host faults every operation except ProgramLogin and
        // BuscarFechaServidor. The fault text is expected as the COMException message.
        Assert.Equal("Debe ingresar al servidor", Assert.Throws<COMException>(() => client.AS_GetProviderNames()).Message);
        LoggedIn();
        // SQLite's error for an unknown table passes through as a fault.
        Assert.Contains("no such table: Nada", Assert.Throws<COMException>(() => Records("Nada")).Message);
    }

    [Fact]
    public void DroppedSessionIsRebuiltByProviderCallsOnly()
    {
        // A second instance with a 1-second idle limit, disposed by using, separate from the
        // instance xUnit built.
        using var test = new KNmAntigTests(1);
        test.WithTable();
        // Waiting 1.5 seconds passes the host's receive timeout, so the host closes the session.
        Thread.Sleep(1500);
        // Generic is expected to report the lost session rather than reconnect.
        Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => test.client.Generic(new object[] { 1 }, out _)).Message);
        // A provider call is expected to reconnect and log in again, so both rows are read.
        Assert.Equal(2, test.Records("Clientes").Length);
        // ProgramLogin appears twice, once from WithTable and once from the rebuilt session.
        // Splitting on the name gives one more piece than there are occurrences.
        Assert.Equal(2, test.calls.ToString().Split("ProgramLogin").Length - 1);
        test.host.Dispose();
        // Stopping the listener leaves the live session open. Waiting past the idle limit drops
        // it, so the next call must reconnect and finds nothing listening.
        Thread.Sleep(1500);
        Assert.Contains("Could not connect", Assert.Throws<COMException>(() => test.Records("Clientes")).Message);
    }
}
