using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

namespace KSlClaprBD.Tests
{
    /// <summary>
    /// The stand-in application server (stubs/ClaprService, built with the solution) under Mono on a
    /// free loopback port.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly string Server;
        private Process process;

        public StandIn()
        {
            // Port 0 lets the operating system choose a free port; the listener is stopped at once
            // so the server process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Server = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start();
        }

        public void Start()
        {
            // This assembly sits in tests/bin/{Configuration}/net10.0/.
            string bin = AppContext.BaseDirectory;
            // With the assembly in tests/bin/Debug/net10.0/, four levels up is the solution root,
            // and Parent.Name gives "Debug", so the path ends in
            // stubs/ClaprService/bin/Debug/net48/ClaprService.exe.
            string exe = Path.Combine(bin, "../../../../stubs/ClaprService/bin", new DirectoryInfo(bin).Parent.Name, "net48/ClaprService.exe");
            process = Process.Start(new ProcessStartInfo("mono", exe + " " + Server) { RedirectStandardOutput = true });
            // This read blocks until the server prints its listening line, which it does only
            // after host.Open.
            process.StandardOutput.ReadLine();
        }

        public void Stop()
        {
            // WaitForExit makes sure the old process has ended before a later Start binds the same
            // port again.
            process.Kill();
            process.WaitForExit();
        }

        public void Dispose() => Stop();
    }

    /// <summary>
    /// IClassFixture gives all tests in this class one shared StandIn, which is disposed after the
    /// last test.
    /// </summary>
    public class KSlClaprTests : IClassFixture<StandIn>
    {
        private readonly StandIn standIn;

        public KSlClaprTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        private KSlClapr Connect()
        {
            var clapr = new KSlClapr();
            clapr.Set_Appserver(standIn.Server, "KSlClaprWCF");
            return clapr;
        }

        private KSlClapr LoggedIn()
        {
            var clapr = Connect();
            clapr.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _);
            return clapr;
        }

        [Fact]
        public void ProgramLogin_opens_the_session()
        {
            using var clapr = Connect();
            Assert.Equal(0, clapr.ProgramLogin(new object[] { "ana", "secreto" }, out object data, out string error));
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void Generic_sends_its_input_and_DBNull_as_one_empty_item()
        {
            using var clapr = LoggedIn();
            Assert.Equal(2, clapr.Generic(new object[] { "uno", 2 }, out object data));
            Assert.Equal(new object[] { "uno", 2 }, data);
            // Passing DBNull.Value is expected to reach the server as one empty string, so the
            // count is 1 and the echo is { "" }.
            Assert.Equal(1, clapr.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_server_clock()
        {
            using var clapr = LoggedIn();
            Assert.InRange(clapr.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_reaches_the_session()
        {
            using var clapr = LoggedIn();
            object owner = null;
            clapr.ActualizarSalidas("NOM001");
            // AS_GetParams answers { provider, user, company, output }, so index 3 is the value
            // set by ActualizarSalidas and index 2 the company.
            Assert.Equal("NOM001", ((object[])clapr.AS_GetParams("P", ref owner))[3]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_a_path_per_program()
        {
            using var clapr = LoggedIn();
            clapr.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "?m=1", "A", "ana", out object data);
            // No company was assigned in this session, so the null company joins as an empty
            // string: "" + "/A/ana/NOM001" + "?m=1" gives "/A/ana/NOM001?m=1".
            Assert.Equal(new object[] { "/A/ana/NOM001?m=1", "/A/ana/NOM002?m=1" }, data);
        }

        [Fact]
        public void GenerarRMT_returns_the_server_result()
        {
            using var clapr = LoggedIn();
            Assert.Equal(2, clapr.GenerarRMT(new object[] { "RMT", 2024 }));
        }

        [Fact]
        public void AsignaEmpresa_sets_the_company_of_the_session()
        {
            using var clapr = LoggedIn();
            object owner = null;
            clapr.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal("EMP01", ((object[])clapr.AS_GetParams("P", ref owner))[2]);
        }

        [Fact]
        public void EjecutarSQL_returns_result_data_and_error()
        {
            using var clapr = LoggedIn();
            Assert.Equal(1, clapr.EjecutarSQL(new object[] { "SELECT ?", 7 }, out object data, out string error));
            Assert.Equal(new object[] { "SELECT ?", 7 }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetProviderNames_lists_the_providers_updated()
        {
            using var clapr = LoggedIn();
            object owner = null;
            clapr.AS_ApplyUpdates("Empleados", "Ana", 0, out _, ref owner);
            clapr.AS_ApplyUpdates("Cargos", "Jefe", 0, out _, ref owner);
            Assert.Equal("Empleados,Cargos", clapr.AS_GetProviderNames());
        }

        [Fact]
        public void AS_ApplyUpdates_keeps_records_that_AS_GetRecords_reads()
        {
            using var clapr = LoggedIn();
            object owner = null;
            object parameters = new object[] { 1 };
            Assert.Equal(DBNull.Value, clapr.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis", "Eva" }, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(3, owner);
            // Count 2 takes the first two of the three stored records.
            Assert.Equal(new object[] { "Ana", "Luis" }, clapr.AS_GetRecords("Empleados", 2, out int recs, 0, "SELECT", ref parameters, ref owner));
            Assert.Equal(2, recs);
        }

        [Fact]
        public void AS_DataRequest_sends_its_data_and_DBNull_as_one_empty_item()
        {
            using var clapr = LoggedIn();
            Assert.Equal(new object[] { "P", "ID", 7 }, clapr.AS_DataRequest("P", new object[] { "ID", 7 }));
            // DBNull.Value as Data arrives as one empty item, after the provider name.
            Assert.Equal(new object[] { "P", "" }, clapr.AS_DataRequest("P", DBNull.Value));
        }

        [Fact]
        public void AS_GetParams_returns_the_server_params()
        {
            using var clapr = LoggedIn();
            object owner = null;
            // In a fresh session, company and output are still null.
            Assert.Equal(new object[] { "P", "ana", null, null }, clapr.AS_GetParams("P", ref owner));
        }

        [Fact]
        public void AS_RowRequest_returns_the_row_and_owner_data()
        {
            using var clapr = LoggedIn();
            object owner = null;
            Assert.Equal(new object[] { "P", "Ana" }, clapr.AS_RowRequest("P", "Ana", 1, ref owner));
            Assert.Equal(1, owner);
        }

        [Fact]
        public void AS_Execute_returns_owner_data()
        {
            using var clapr = LoggedIn();
            object parameters = 7, owner = null;
            clapr.AS_Execute("P", "DELETE", ref parameters, ref owner);
            Assert.Equal("P: DELETE", owner);
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            var clapr = LoggedIn();
            clapr.Dispose();
            // The test expects the call after Dispose to fail with a COMException whose message
            // names ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => clapr.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void After_a_restart_AS_data_calls_log_in_again_and_retry_while_AS_Execute_and_Generic_report_the_loss()
        {
            var clapr = LoggedIn();
            var refused = Connect();
            refused.ProgramLogin(new object[] { "", "secreto" }, out _, out _);
            standIn.Stop();
            standIn.Start();
            // The restart drops every session, yet this call is expected to succeed, because the
            // test name says AS data calls sign in again and retry.
            Assert.Equal(new object[] { "P", 1 }, clapr.AS_DataRequest("P", new object[] { 1 }));
            // The retry for refused signs in with its failed empty user, so the login error
            // "Usuario vacio" is what surfaces.
            Assert.Equal("Usuario vacio", Assert.Throws<COMException>(() => refused.AS_GetProviderNames()).Message);

            standIn.Stop();
            standIn.Start();
            object parameters = null, owner = null;
            // After the second restart, AS_Execute and Generic are expected to throw instead of
            // signing in again.
            Assert.Throws<COMException>(() => clapr.AS_Execute("P", "DELETE", ref parameters, ref owner));
            Assert.Throws<COMException>(() => clapr.Generic(new object[] { 1 }, out _));
            clapr.Dispose();
        }

        [Fact]
        public void Failures_come_back_as_COMException_but_casts_outside_the_try()
        {
            using var clapr = Connect();
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => clapr.AS_GetProviderNames()).Message);
            // A refused login is reported through the result 1 and pStError, not by an exception.
            Assert.Equal(1, clapr.ProgramLogin(new object[] { "", "secreto" }, out _, out string error));
            Assert.Equal("Usuario vacio", error);
            // A string where an array is expected gives a COMException for ProgramLogin, but an
            // InvalidCastException for Generic and AS_DataRequest, which the test name places
            // outside the try.
            Assert.Throws<COMException>(() => clapr.ProgramLogin("ana", out _, out _));
            Assert.Throws<InvalidCastException>(() => clapr.Generic("ana", out _));
            Assert.Throws<InvalidCastException>(() => clapr.AS_DataRequest("P", "ana"));
        }

        [Fact]
        public void AS_GetRecords_sends_CommandText_and_Params_as_the_server_expects_and_clears_Params()
        {
            using var clapr = LoggedIn();
            object parameters = DBNull.Value, owner = null;
            clapr.AS_GetRecords("P", -1, out _, 0, null, ref parameters, ref owner);
            Assert.Equal(new object[] { "", "" }, owner);
            parameters = 5;
            clapr.AS_GetRecords("P", -1, out _, 0, "SELECT", ref parameters, ref owner);
            // A single value is expected to arrive as one item after CommandText.
            Assert.Equal(new object[] { "SELECT", 5 }, owner);
            parameters = new object[] { 1, 2 };
            clapr.AS_GetRecords("P", -1, out _, 0, "SELECT", ref parameters, ref owner);
            Assert.Equal(new object[] { "SELECT", 1, 2 }, owner);
            // After the call, the test expects Params to be cleared to "".
            Assert.Equal("", parameters);
        }
    }
}
