/*
 * Tests ProgramClient end to end against a ProgramServer host running in the same process. Each
 * test gets a fresh host on a free loopback port with providers Empleados and Nomina, and Dispose
 * tears it down. Most tests log in through Connect first, because the server refuses every call
 * except ProgramLogin on a session that has not logged in. Parallel runs are turned off because
 * the server's Delay and provider dictionary are static and shared by every host in the process.
 * Provider values therefore carry over between tests, since Open only adds names that are missing.
 * SlowServer forces timeouts, Restart drops connections, and ConsoleOf reads the server's log
 * lines to see what reached it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using ProgramAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProgramAccess.Tests
{
    /// <summary>
    /// Each test drives ProgramClient as its COM caller does, against the stand-in application
    /// server opened on a free loopback port.
    /// </summary>
    public class ProgramClientTests : IDisposable
    {
        readonly int port;
        ServiceHost host;

        public ProgramClientTests()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped right
            // away so that the ServiceHost can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = ProgramServer.ProgramServer.Open(port, "Empleados", "Nomina");
        }

        public void Dispose()
        {
            // Delay is static and outlives this host, so it is reset here; otherwise the tests
            // after a SlowServer test would wait two seconds per call.
            host.Abort();
            ProgramServer.ProgramServer.Delay = TimeSpan.Zero;
        }

        ProgramClient Connect(bool login = true)
        {
            var client = new ProgramClient();
            client.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            // Asserting 0 here makes a failed login fail the test at this point, rather than later
            // as a "login required" fault.
            if (login) Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            return client;
        }

        /// <summary>The server goes away and comes back on the same port.</summary>
        void Restart()
        {
            // Aborting drops the client's open session. The new host keeps the provider values
            // already stored, because Open skips names already in the static dictionary.
            host.Abort();
            host = ProgramServer.ProgramServer.Open(port, "Empleados", "Nomina");
        }

        /// <summary>The server now answers after two seconds, while the client's channel waits one.</summary>
        static void SlowServer(ProgramClient client)
        {
            ProgramServer.ProgramServer.Delay = TimeSpan.FromSeconds(2);
            // The lookup depends on the private field being named channel; if the field is
            // renamed, GetField returns null and this line throws.
            var channel = (IContextChannel)typeof(ProgramClient).GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            // A one-second timeout against a two-second server delay makes every later call on
            // this client time out.
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
        }

        static string ConsoleOf(Action action)
        {
            // The server logs each call to Console in this same process, so redirecting
            // Console.Out captures those lines. The finally block restores it even when the action
            // throws.
            var saved = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(saved); }
            return writer.ToString();
        }

        [Fact]
        public void ProgramLogin_returns_the_user_or_the_servers_error()
        {
            var client = Connect(false);
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);

            // The server answers 1 when the first element, the user name, is empty.
            Assert.Equal(1, client.ProgramLogin(new object[] { "", "secret" }, out dataOut, out error));
            Assert.Equal("a user name is required", error);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_servers_clock()
        {
            var date = Connect().BuscarFechaServidor();
            // The server runs on the same machine, so its clock should fall within a minute of the
            // local one.
            Assert.True(Math.Abs((date - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void Generic_sends_the_values_and_DBNull_as_one_empty_element()
        {
            var client = Connect();
            object dataOut;
            Assert.Equal(2, client.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, dataOut);
            // The server returns the array's length and echoes it back. The expected 1 and { "" }
            // show that DBNull.Value goes out as a one-element array holding an empty string.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void EjecutarSQL_returns_the_result_the_data_and_the_error_text()
        {
            var client = Connect();
            object dataOut;
            string error;
            Assert.Equal(1, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            // The server returns 0 and an error text when the first element converts to an empty
            // string.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("the SQL text is empty", error);

            // A timed-out statement may already have run, so it is not replayed.
            SlowServer(client);
            var exc = Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "update t" }, out dataOut, out error));
            Assert.Contains("El tiempo de inactividad ha sido superado", exc.Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_the_paths_and_maps_a_bad_argument()
        {
            var client = Connect();
            object dataOut;
            client.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "params", "tipo", "codigo", out dataOut);
            Assert.Equal(new object[] { "P1", "P2", "params", "tipo", "codigo" }, dataOut);
            // Passing a plain string where an array is expected yields a COMException whose
            // message begins with the full name of the cast exception type.
            var exc = Assert.Throws<COMException>(() => client.BuscarPathProgramaArreglo("P1", "", "", "", out dataOut));
            Assert.StartsWith("System.InvalidCastException", exc.Message);
        }

        [Fact]
        public void GenerarRMT_AsignaEmpresa_and_ActualizarSalidas_reach_the_server()
        {
            var client = Connect();
            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
            // The server's log formats an array argument in brackets with its elements joined by
            // commas, so { "01", "Principal" } is logged as [01,Principal].
            Assert.Contains("AsignaEmpresa([01,Principal])", ConsoleOf(() => client.AsignaEmpresa(new object[] { "01", "Principal" })));
            Assert.Contains("ActualizarSalidas(NOM100)", ConsoleOf(() => client.ActualizarSalidas("NOM100")));
        }

        [Fact]
        public void AS_GetProviderNames_returns_the_servers_providers()
        {
            Assert.Equal("Empleados,Nomina", Connect().AS_GetProviderNames());
        }

        [Fact]
        public void AS_ApplyUpdates_then_AS_GetRecords_returns_the_delta()
        {
            var client = Connect();
            object owner = null;
            int errors, recs;
            // The server returns null here, and the test expects the client to hand back
            // DBNull.Value instead.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Nomina", "delta-1", 0, out errors, ref owner));
            Assert.Equal(0, errors);

            object parameters = new object[] { "p1" };
            // The returned value is the Nomina data stored by the previous call, and RecsOut is 1
            // because that data is not null.
            Assert.Equal("delta-1", client.AS_GetRecords("Nomina", -1, out recs, 0, "select *", ref parameters, ref owner));
            Assert.Equal(1, recs);
            // The server sets Params to a one-element array holding "select *", yet the caller's
            // ref argument is expected back as an empty string.
            Assert.Equal("", parameters);

            parameters = DBNull.Value;
            Assert.Equal("delta-1", client.AS_GetRecords("Nomina", -1, out recs, 0, null, ref parameters, ref owner));

            // A timed-out delta may already have been applied, so it is not sent again.
            SlowServer(client);
            var exc = Assert.Throws<COMException>(() => client.AS_ApplyUpdates("Nomina", "delta-2", 0, out errors, ref owner));
            Assert.Contains("El tiempo de inactividad ha sido superado", exc.Message);
        }

        [Fact]
        public void AS_DataRequest_sends_the_elements_and_DBNull_as_one_empty_element()
        {
            var client = Connect();
            Assert.Equal("a,b", client.AS_DataRequest("Empleados", new object[] { "a", "b" }));
            // DBNull.Value arrives as one empty element, and joining a single empty string gives
            // "".
            Assert.Equal("", client.AS_DataRequest("Empleados", DBNull.Value));
        }

        [Fact]
        public void AS_GetParams_returns_the_command_of_AS_Execute()
        {
            var client = Connect();
            object parameters = "x", owner = null;
            client.AS_Execute("Empleados", "update empleados", ref parameters, ref owner);
            // AS_Execute stores the command text on the provider, and AS_GetParams reads back that
            // same field.
            Assert.Equal("update empleados", client.AS_GetParams("Empleados", ref owner));
        }

        [Fact]
        public void AS_RowRequest_returns_the_row()
        {
            object owner = null;
            Assert.Equal("row-5", Connect().AS_RowRequest("Empleados", "row-5", 0, ref owner));
        }

        [Fact]
        public void Faults_reach_the_caller_as_COMException_with_the_servers_text()
        {
            object owner = null;
            // Ventas is not among the names passed to Open, so Find faults with "unknown provider:
            // Ventas". The fault text is carried into the COMException message.
            var exc = Assert.Throws<COMException>(() => Connect().AS_RowRequest("Ventas", "r", 0, ref owner));
            Assert.Contains("unknown provider: Ventas", exc.Message);
            exc = Assert.Throws<COMException>(() => Connect(false).BuscarFechaServidor());
            Assert.Contains("login required", exc.Message);
        }

        [Fact]
        public void Reconnect_logs_in_again_where_the_call_retries()
        {
            var client = Connect();
            object owner = null, parameters = DBNull.Value, dataOut;
            int errors, recs;
            string error;
            client.AS_ApplyUpdates("Nomina", "delta-2", 0, out errors, ref owner);
            Restart();
            // The new host's session has not logged in, so this call succeeds only if the client
            // reconnects and logs in again. It returns delta-2 because provider data survived the
            // restart.
            Assert.Equal("delta-2", client.AS_GetRecords("Nomina", -1, out recs, 0, "", ref parameters, ref owner));

            Restart();
            // Unlike AS_GetRecords above, this call is expected to fail after a restart, with the
            // client's timeout text.
            var exc = Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            Assert.Contains("El tiempo de inactividad ha sido superado", exc.Message);

            client = Connect();
            Restart();
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            // These expected values differ from the { "ana" } and "" that the server's
            // ProgramLogin returns on a live session.
            Assert.Equal(0, dataOut);
            Assert.NotEqual("", error);
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            var client = Connect();
            client.Dispose();
            // After Dispose, any further call is expected to surface as a COMException.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
