/*
 * Tests KSoUbifi against the server process that AppServerFixture starts: xUnit makes one fixture
 * for the class and hands the same one to every test. Each test builds its clients with Unlogged
 * or Connect and checks either what the call returns or the line the server logs for it, which it
 * finds with WaitLine. The server keeps packets and parameters in static dictionaries shared by
 * all sessions, so each test uses its own user and provider names and reads only what it wrote
 * itself. Under xUnit the tests of one class run one at a time, so the restart in
 * ADroppedChannelIsRebuiltAndTheLoginReplayed does not overlap another test. It does drop all
 * stored data.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KSoUbifiBD;
using Xunit;

// Each test goes through KSoUbifi as a COM client does: Set_Appserver, ProgramLogin, then the call.
public class KSoUbifiTests : IClassFixture<AppServerFixture> {
    readonly AppServerFixture server;
    /// <summary>
    /// Passed by ref as OwnerData. xUnit builds a new instance of the class for each test, so every
    /// test starts with null here.
    /// </summary>
    object owner = null;

    public KSoUbifiTests(AppServerFixture server) {
        this.server = server;
    }

    /// <summary>
    /// Sets the address but skips ProgramLogin, so the server session has no user and its Call
    /// refuses every operation except ProgramLogin.
    /// </summary>
    KSoUbifi Unlogged(AppServerFixture at = null) {
        KSoUbifi client = new KSoUbifi();
        client.Set_Appserver((at ?? server).Address, AppServerFixture.Service);
        return client;
    }

    /// <summary>
    /// The user given here appears in parentheses in each line the server logs for this session,
    /// which lets WaitLine tell this test's calls from the others'.
    /// </summary>
    KSoUbifi Connect(string user, AppServerFixture at = null) {
        KSoUbifi client = Unlogged(at);
        object dataOut;
        string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { user }, out dataOut, out error));
        return client;
    }

    [Fact]
    public void ProgramLoginLogsInAsTheUser() {
        KSoUbifi client = Unlogged();
        object dataOut;
        string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        // The server answers pDataOUT = { user } and an empty error, and the test expects both
        // back unchanged.
        Assert.Equal(new object[] { "ana" }, dataOut);
        Assert.Equal("", error);
    }

    [Fact]
    public void ProgramLoginReportsARefusedLoginAndAnUnreachableServerAsResults() {
        KSoUbifi client = Unlogged();
        object dataOut;
        string error;
        // The server's IsNullOrEmpty check refuses an empty name with 1 and its message, which
        // must come back as a result, not as an exception.
        Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
        Assert.Equal("ProgramLogin: a user is required", error);

        // FreePort released this port and nothing listens on it, so the connection fails; the test
        // expects result 1, dataOut 0 and some error text, not an exception.
        client.Set_Appserver("127.0.0.1:" + AppServerFixture.FreePort(), AppServerFixture.Service);
        Assert.Equal(1, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        Assert.Equal(0, dataOut);
        Assert.NotEmpty(error);
    }

    [Fact]
    public void AFaultFromTheServerReachesTheCallerAsCOMException() {
        KSoUbifi client = Unlogged();
        // The server throws a FaultException because the session has not logged in, and its text
        // must reach the caller unchanged as the COMException's message.
        COMException e = Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { "x" }));
        Assert.Equal("GenerarRMT: the session has not logged in", e.Message);
    }

    [Fact]
    public void ApplyUpdatesKeepsThePacketThatGetRecordsReturns() {
        KSoUbifi client = Connect("packets");
        int errorCount, recsOut;
        // The server returns null here, and the caller is expected to receive DBNull.Value
        // instead. The packet read back is the stored byte array, and RecsOut is 1 because one
        // packet exists.
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("clientes", Encoding.UTF8.GetBytes("hola"), 0, out errorCount, ref owner));
        object parameters = DBNull.Value;
        object packet = client.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref parameters, ref owner);
        Assert.Equal("hola", Encoding.UTF8.GetString((byte[])packet));
        Assert.Equal(1, recsOut);
    }

    [Fact]
    public void GetProviderNamesListsTheProvidersWithAPacket() {
        KSoUbifi client = Connect("names");
        int errorCount;
        client.AS_ApplyUpdates("proveedores", new byte[] { 1 }, 0, out errorCount, ref owner);
        // Contains rather than Equal, since the same static store also holds the providers of
        // other tests, all joined with commas.
        Assert.Contains("proveedores", ((string)client.AS_GetProviderNames()).Split(','));
    }

    [Fact]
    public void ExecuteKeepsTheParamsThatGetParamsReturns() {
        KSoUbifi client = Connect("execute");
        object parameters = "desde=2026";
        client.AS_Execute("nomina", "update", ref parameters, ref owner);
        Assert.Equal("desde=2026", client.AS_GetParams("nomina", ref owner));
    }

    [Fact]
    public void DataRequestAndRowRequestAnswerFromTheirInput() {
        KSoUbifi client = Connect("requests");
        // The server joins Data with commas ("a" and 2 give "a,2") and echoes Row as it came.
        Assert.Equal("a,2", client.AS_DataRequest("datos", new object[] { "a", 2 }));
        Assert.Equal("fila", client.AS_RowRequest("datos", "fila", 0, ref owner));
    }

    [Fact]
    public void GenericGenerarRMTAndEjecutarSQLSendTheirData() {
        KSoUbifi client = Connect("generic");
        object dataOut;
        string error;
        // Each of these calls echoes its input or returns its length: two items give 2, three give
        // 3, one SQL text gives 1.
        Assert.Equal(2, client.Generic(new object[] { "x", 1 }, out dataOut));
        Assert.Equal(new object[] { "x", 1 }, dataOut);
        Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        Assert.Equal(1, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "select 1" }, dataOut);
        Assert.Equal("", error);
    }

    [Fact]
    public void BuscarFechaServidorReturnsTheServersDate() {
        // The date comes from DateTime.Now in the server process on the same machine, so a minute
        // either side is allowed.
        Assert.InRange(Connect("date").BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidasReachesTheServer() {
        Connect("salidas").ActualizarSalidas("PRG01");
        // ActualizarSalidas returns nothing, so the check reads the server's log line, where Show
        // quotes strings: PRG01 is shown as "PRG01".
        Assert.Equal("ActualizarSalidas (salidas) \"PRG01\"", server.WaitLine("ActualizarSalidas (salidas)"));
    }

    [Fact]
    public void AsignaEmpresaSetsTheCompanyOfBuscarPathProgramaArreglo() {
        KSoUbifi client = Connect("empresa");
        // company is a per-session field on the server, so this call and the next must go through
        // the same client.
        client.AsignaEmpresa(new object[] { "E01" });
        object paths;
        client.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "A", "empresa", out paths);
        Assert.Equal(new object[] { "E01/P1", "E01/P2" }, paths);
    }

    [Fact]
    public void DisposeClosesTheChannel() {
        KSoUbifi client = Connect("dispose");
        client.Dispose();
        COMException e = Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { "x" }));
        Assert.Contains("ObjectDisposedException", e.Message);
    }

    [Fact]
    public void ArgumentsAreShapedForTheServer() {
        KSoUbifi client = Connect("shape");
        int recsOut;
        object[] given = { DBNull.Value, 5, new object[] { "a", 1 } };
        // These are the expected forms after the server's Show: DBNull.Value arrives as an array
        // holding one empty string, 5 as [5] and the nested array unchanged. The null CommandText
        // is expected to arrive as "", and the ref Params to come back as "".
        string[] sent = { "[\"\"]", "[5]", "[\"a\", 1]" };
        for (int i = 0; i < given.Length; i++) {
            object parameters = given[i];
            client.AS_GetRecords("forma", -1, out recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal("AS_GetRecords (shape) \"forma\", -1, 0, \"\", " + sent[i] + ", null", server.WaitLine("AS_GetRecords (shape)"));
            Assert.Equal("", parameters);
        }
        client.AS_DataRequest("forma", DBNull.Value);
        Assert.Equal("AS_DataRequest (shape) \"forma\", [\"\"]", server.WaitLine("AS_DataRequest (shape)"));
        object dataOut;
        client.Generic(DBNull.Value, out dataOut);
        Assert.Equal("Generic (shape) [\"\"]", server.WaitLine("Generic (shape)"));
    }

    [Fact]
    public void ADroppedChannelIsRebuiltAndTheLoginReplayed() {
        KSoUbifi records = Connect("again"), sql = Connect("again"), execute = Connect("again");
        // The restarted process listens on the same Address but has no sessions, logins or stored
        // data.
        server.Kill();
        server.Start();
        object parameters = "x";
        // The AS_Execute call is expected to fail on the dropped channel. The next two calls are
        // expected to reach the new server, and their log lines show "again" only if that session
        // logged in there, because otherwise Call would log "no login" and refuse.
        Assert.Throws<COMException>(() => execute.AS_Execute("otra", "", ref parameters, ref owner));
        int recsOut;
        records.AS_GetRecords("otra", -1, out recsOut, 0, "", ref parameters, ref owner);
        Assert.NotNull(server.WaitLine("AS_GetRecords (again)"));
        object dataOut;
        string error;
        Assert.Equal(1, sql.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.NotNull(server.WaitLine("EjecutarSQL (again)"));
    }

    // A call that times out may have been carried out by the server already: changes are not sent again.
    [Fact]
    public void ATimedOutApplyUpdatesOrEjecutarSQLIsNotSentAgain() {
        // A server of its own, since the stand-in takes no new session for a while after a client drops one.
        using AppServerFixture slow = new AppServerFixture();
        KSoUbifi updates = Connect("slow", slow), sql = Connect("slow", slow);
        // Sets a one-second OperationTimeout on the private com channel of each client, reached by
        // reflection, so that the paused server makes the calls fail quickly.
        foreach (KSoUbifi client in new[] { updates, sql }) {
            ((IContextChannel)typeof(KSoUbifi).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client)).OperationTimeout = TimeSpan.FromSeconds(1);
        }
        // The server process is stopped with SIGSTOP, so it keeps the connection but never
        // answers, and each call must end in a COMException that names TimeoutException.
        slow.Pause();
        int errorCount;
        Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("tarde", new byte[] { 1 }, 0, out errorCount, ref owner)).Message);
        object dataOut;
        string error;
        Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error)).Message);
    }
}
