// Stand-in for the application server behind IAppServerService. The real server is a whole
// business back end and is not rebuilt here: this one answers every call from what it is sent, with
// one SQLite in-memory database shared by all sessions.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using ClientBridge.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    // Mono's WCF sends a FaultException's own message only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static readonly SqliteConnection db = Open();
        private static string g_user;
        private static string g_password;
        private bool logged;
        private object company;

        static void Main(string[] args)
        {
            ServiceHost host = Host(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("AppServer stand-in listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service on loopback at the address that ServiceWrapper builds for the port.
        /// </summary>
        public static ServiceHost Host(int port, string user, string password)
        {
            g_user = user;
            g_password = password;
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/" + typeof(IAppServerService).Name);
            host.Open();
            return host;
        }

        private static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs sql with the values as its parameters and gives at most max rows (all when max is
        /// negative), each with its columns joined by '|'. A statement with no columns gives the
        /// number of rows it changed.
        /// </summary>
        private static List<string> Run(string sql, IEnumerable<object> values, int max = -1)
        {
            lock (db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    foreach (object value in values)
                        cmd.Parameters.Add(new SqliteParameter { Value = value });
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        List<string> rows = new List<string>();
                        if (reader.FieldCount == 0)
                            rows.Add(reader.RecordsAffected.ToString());
                        while ((max < 0 || rows.Count < max) && reader.Read())
                        {
                            string[] columns = new string[reader.FieldCount];
                            for (int i = 0; i < columns.Length; i++)
                                columns[i] = Convert.ToString(reader.GetValue(i));
                            rows.Add(string.Join("|", columns));
                        }
                        return rows;
                    }
                }
            }
        }

        private void CheckLogin()
        {
            if (!logged)
                throw new FaultException("Sesion no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            logged = pDataIN.Length == 2 && Equals(pDataIN[0], g_user) && Equals(pDataIN[1], g_password);
            pDataOUT = logged ? new object[] { g_user } : new object[0];
            pStError = logged ? "" : "Usuario o clave no validos";
            return logged ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            string[] values = Convert.ToString(Delta).Split('|');
            string marks = string.Join(",", Array.ConvertAll(values, v => "?"));
            try
            {
                Run("INSERT INTO " + ProviderName + " VALUES (" + marks + ")", values);
                ErrorCount = 0;
                return null;
            }
            catch (SqliteException e)
            {
                ErrorCount = 1;
                return e.Message;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            string sql = CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText;
            List<string> rows = Run(sql, Params, Count);
            RecsOut = rows.Count;
            return string.Join("\n", rows);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return string.Join("|", Data);
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join("|", Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return string.Join("|", Run("SELECT name FROM pragma_table_info(?)", new object[] { ProviderName }));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            List<string> rows = Run("SELECT * FROM " + ProviderName + " WHERE rowid = ?", new object[] { Row });
            return rows.Count == 0 ? null : rows[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            try
            {
                Run(CommandText, Params == null ? new object[0] : new object[] { Params });
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = Array.ConvertAll(pArrPrograma, p => (object)Path.Combine(Environment.CurrentDirectory, p + ".exe"));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            Console.WriteLine("GenerarRMT: " + string.Join("|", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = pDataIN[0];
            Console.WriteLine("AsignaEmpresa: " + company);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            object[] values = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, values, 0, values.Length);
            try
            {
                pDataOUT = Run(Convert.ToString(pDataIN[0]), values).ConvertAll(row => (object)row).ToArray();
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }
    }
}
