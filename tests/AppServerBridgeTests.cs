using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using ClientBridge;
using Xunit;

namespace ClientBridge.Tests
{
    /// <summary>
    /// Hosts the stand-in application server in the test process on a free loopback port.
    /// </summary>
    public class StandIn : IDisposable
    {
        public readonly int Port;
        public ServiceHost Host;

        public StandIn()
        {
            // Binding to port 0 makes the system pick a free port. The listener is stopped so that
            // the service host can bind that port next.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Host = AppServerService.Host(Port, "admin", "secreto");
        }

        /// <summary>
        /// Drops every open channel and serves the same port again.
        /// </summary>
        public void Restart(string password)
        {
            // Abort tears the host down without waiting for open sessions to close. Bridges still
            // connected see a dropped channel on their next call.
            Host.Abort();
            // Reusing Port keeps existing bridges pointed at the new host. The password decides
            // whether their next login succeeds.
            Host = AppServerService.Host(Port, "admin", password);
        }

        public void Dispose()
        {
            Host.Abort();
        }
    }

    public class AppServerBridgeTests : IClassFixture<StandIn>
    {
        private readonly StandIn server;

        public AppServerBridgeTests(StandIn server)
        {
            this.server = server;
        }

        /// <summary>
        /// The login result is not checked here. Tests that need a failed login call ProgramLogin
        /// themselves.
        /// </summary>
        private AppServerBridge Connect(string password = "secreto")
        {
            AppServerBridge bridge = new AppServerBridge();
            bridge.Set_Appserver("127.0.0.1", server.Port.ToString());
            object data;
            string error;
            bridge.ProgramLogin(new object[] { "admin", password }, out data, out error);
            return bridge;
        }

        /// <summary>
        /// Runs sql through EjecutarSQL and gives its output rows.
        /// </summary>
        private static object[] Sql(AppServerBridge bridge, params object[] sqlAndValues)
        {
            // sqlAndValues puts the SQL text in element 0 and the parameter values after it. A
            // nonzero result fails the test before data is cast to object[].
            object data;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(sqlAndValues, out data, out error));
            return (object[])data;
        }

        /// <summary>
        /// Counts this machine's open client connections to a stand-in's port.
        /// </summary>
        private static int Connections(int port)
        {
            // Only the client side of each connection matches. The server side has the client's
            // ephemeral port as its remote endpoint.
            return Array.FindAll(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(),
                c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established).Length;
        }

        [Fact]
        public void ConnectAndLogin()
        {
            using (AppServerBridge bridge = new AppServerBridge())
            {
                object data;
                string error;
                bridge.Set_Appserver("127.0.0.1", server.Port.ToString());
                // A wrong password gives 1 and the error text, and leaves the session logged out.
                Assert.Equal(1, bridge.ProgramLogin(new object[] { "admin", "mala" }, out data, out error));
                Assert.Equal("Usuario o clave no validos", error);
                // A server fault on a session that has not logged in reaches the caller as a COMException.
                COMException fault = Assert.Throws<COMException>(() => bridge.Generic(new object[] { "x" }, out data));
                Assert.Equal("Sesion no iniciada", fault.Message);

                // The same bridge can log in again after a failure. The output data holds the user
                // name.
                Assert.Equal(0, bridge.ProgramLogin(new object[] { "admin", "secreto" }, out data, out error));
                Assert.Equal(new object[] { "admin" }, data);
            }
            // Building the channel again releases the previous one and its connection. A server of
            // its own keeps other tests' connections out of the count.
            using (StandIn own = new StandIn())
            using (AppServerBridge bridge = new AppServerBridge())
            {
                object data;
                string error;
                bridge.Set_Appserver("127.0.0.1", own.Port.ToString());
                bridge.ProgramLogin(new object[] { "admin", "secreto" }, out data, out error);
                bridge.Set_Appserver("127.0.0.1", own.Port.ToString());
                Assert.Equal(0, bridge.ProgramLogin(new object[] { "admin", "secreto" }, out data, out error));
                // A count of 1 means the first channel's connection was released. A count of 2
                // would mean it stayed open.
                Assert.Equal(1, Connections(own.Port));
            }
        }

        [Fact]
        public void GetRecords()
        {
            using (AppServerBridge bridge = Connect())
            {
                // CREATE TABLE has no IF NOT EXISTS. A second test that used the same name against
                // the shared database would fail here.
                Sql(bridge, "CREATE TABLE leer (codigo INTEGER, nombre TEXT)");
                Sql(bridge, "INSERT INTO leer VALUES (1, 'Ana'), (2, 'Luis')");
                object owner = null;
                int count;

                // A null command text and DBNull.Value parameters read the whole table. The test
                // expects parameters to come back as an empty string.
                object parameters = DBNull.Value;
                Assert.Equal("1|Ana\n2|Luis", bridge.AS_GetRecords("leer", -1, out count, 0, null, ref parameters, ref owner));
                Assert.Equal(2, count);
                Assert.Equal("", parameters);

                // The value 2 fills the ? in the command text, so only the row with codigo 2 is
                // returned.
                parameters = 2;
                Assert.Equal("Luis", bridge.AS_GetRecords("leer", -1, out count, 0, "SELECT nombre FROM leer WHERE codigo = ?", ref parameters, ref owner));
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void ApplyUpdates()
        {
            using (AppServerBridge bridge = Connect())
            {
                Sql(bridge, "CREATE TABLE aplicar (codigo INTEGER, nombre TEXT)");
                object owner = null;
                int errors;

                // The test expects a successful update to come back as DBNull.Value with an error
                // count of 0.
                Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("aplicar", "1|Ana", 0, out errors, ref owner));
                Assert.Equal(0, errors);
                Assert.Equal(new object[] { "1|Ana" }, Sql(bridge, "SELECT * FROM aplicar"));

                // Three values for a two-column table make the insert fail. The SQLite message,
                // which mentions "3 values", is returned as the result, and the error count is 1.
                Assert.Contains("3 values", (string)bridge.AS_ApplyUpdates("aplicar", "2|Luis|x", 0, out errors, ref owner));
                Assert.Equal(1, errors);
            }
        }

        [Fact]
        public void ProviderInformationAndRequests()
        {
            using (AppServerBridge bridge = Connect())
            {
                Sql(bridge, "CREATE TABLE proveedor (codigo INTEGER, nombre TEXT)");
                Sql(bridge, "INSERT INTO proveedor VALUES (1, 'Ana'), (2, 'Luis')");
                object owner = null;

                // Contains is used because tables from other tests share the database and also
                // appear in the list.
                Assert.Contains("proveedor", ((string)bridge.AS_GetProviderNames()).Split('|'));
                Assert.Equal("codigo|nombre", bridge.AS_GetParams("proveedor", ref owner));
                // rowid 2 is the second row inserted above, so the expected row is "2|Luis".
                Assert.Equal("2|Luis", bridge.AS_RowRequest("proveedor", 2, 0, ref owner));
                Assert.Equal("a|1", bridge.AS_DataRequest("proveedor", new object[] { "a", 1 }));
                // DBNull.Value as the request data is expected to give an empty string.
                Assert.Equal("", bridge.AS_DataRequest("proveedor", DBNull.Value));
            }
        }

        [Fact]
        public void Execute()
        {
            using (AppServerBridge bridge = Connect())
            {
                Sql(bridge, "CREATE TABLE ejecutar (nombre TEXT)");
                Sql(bridge, "INSERT INTO ejecutar VALUES ('Ana'), ('Luis')");
                object owner = null;

                object parameters = "Ana";
                bridge.AS_Execute("ejecutar", "DELETE FROM ejecutar WHERE nombre = ?", ref parameters, ref owner);
                Assert.Equal(new object[] { "Luis" }, Sql(bridge, "SELECT * FROM ejecutar"));

                // The table does not exist, so the statement fails on the server. The test expects
                // the SQLite message inside the COMException.
                COMException fault = Assert.Throws<COMException>(() => bridge.AS_Execute("ejecutar", "DELETE FROM falta", ref parameters, ref owner));
                Assert.Contains("no such table: falta", fault.Message);
            }
        }

        [Fact]
        public void ApplicationCalls()
        {
            using (AppServerBridge bridge = Connect())
            {
                object data;
                string error;
                Sql(bridge, "CREATE TABLE aplicacion (nombre TEXT)");
                // A statement that returns no columns yields its count of changed rows as a single
                // string: one inserted row gives "1".
                Assert.Equal(new object[] { "1" }, Sql(bridge, "INSERT INTO aplicacion VALUES (?)", "Ana"));
                Assert.Equal(new object[] { "Ana" }, Sql(bridge, "SELECT nombre FROM aplicacion WHERE nombre = ?", "Ana"));
                // The misspelled SQL is expected to return 1 with the syntax error text, not to
                // throw.
                Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELEC 1" }, out data, out error));
                Assert.Contains("syntax error", error);

                // DBNull.Value as input is expected to arrive as a one-element array holding an
                // empty string, so the result is 1.
                Assert.Equal(1, bridge.Generic(DBNull.Value, out data));
                Assert.Equal(new object[] { "" }, data);

                // Server and test share a process and a clock, so one minute either way is plenty.
                Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

                bridge.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "", "U", "admin", out data);
                Assert.EndsWith("/NOMINA.exe", (string)((object[])data)[0]);

                // The expected result is the number of input items: two.
                Assert.Equal(2, bridge.GenerarRMT(new object[] { "2026", "12" }));
                bridge.AsignaEmpresa(new object[] { "EMP01" });
                bridge.ActualizarSalidas("NOMINA");
            }
        }

        [Fact]
        public void ReconnectReplaysLogin()
        {
            // All three bridges log in before the restart, so each holds a session that the
            // restart drops.
            AppServerBridge noRetry = Connect(), retry = Connect(), refused = Connect();
            object data;
            object parameters = DBNull.Value, owner = null;
            int count;
            try
            {
                server.Restart("secreto");
                // Generic does not retry: the dropped channel reaches the caller as the inactivity message.
                COMException dropped = Assert.Throws<COMException>(() => noRetry.Generic(new object[] { "x" }, out data));
                Assert.Contains("El tiempo de inactividad ha sido superado", dropped.Message);
                // AS_GetRecords rebuilds the channel and logs in again, so the call succeeds.
                retry.AS_GetRecords("sqlite_master", 0, out count, 0, null, ref parameters, ref owner);
                Assert.Equal(0, count);

                // The new password makes the replayed login with "secreto" fail. Its error text is
                // expected as the COMException message.
                server.Restart("otra");
                COMException relogin = Assert.Throws<COMException>(() => refused.AS_GetRecords("sqlite_master", 0, out count, 0, null, ref parameters, ref owner));
                Assert.Equal("Usuario o clave no validos", relogin.Message);
            }
            finally
            {
                // The finally block restores "secreto" so that later tests using the shared
                // fixture can still log in. It then disposes all three bridges.
                server.Restart("secreto");
                noRetry.Dispose();
                retry.Dispose();
                refused.Dispose();
            }
        }

        [Fact]
        public void DisposeClosesChannel()
        {
            AppServerBridge bridge = Connect();
            bridge.Dispose();
            object data;
            // A call after Dispose is expected to fail with a COMException whose message names
            // ObjectDisposedException.
            COMException closed = Assert.Throws<COMException>(() => bridge.Generic(new object[] { "x" }, out data));
            Assert.Contains("ObjectDisposedException", closed.Message);
        }
    }
}
