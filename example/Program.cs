/*
 * Runs one bridge session from the command line: args[0] and args[1] pick the server's host and
 * port, and args[2] and args[3] are the login user and password. After a successful login it calls
 * each bridge method once, in a fixed order, and prints what comes back. The owner and parameters
 * variables are passed by ref and reused across calls. Text formats every result so that arrays
 * print readably.
 */
using System;
using ClientBridge;

namespace Example
{
    /// <summary>
    /// Plays the legacy COM caller: usage Example.exe host port user password.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Non-array values go through Convert.ToString, and an object[] prints as a bracketed
        /// list: new object[] { "Ana", 1 } gives "[Ana, 1]". string.Join calls ToString on each
        /// element, and a null element becomes empty text.
        /// </summary>
        static string Text(object value)
        {
            object[] items = value as object[];
            return items == null ? Convert.ToString(value) : "[" + string.Join(", ", items) + "]";
        }

        static void Main(string[] args)
        {
            // The using block disposes the bridge on every way out, including the early return
            // after a failed login.
            using (AppServerBridge bridge = new AppServerBridge())
            {
                // owner starts as null and is handed by ref to every AS_ call. parameters starts
                // as DBNull.Value for AS_GetRecords and becomes a string before AS_Execute.
                object data, owner = null, parameters = DBNull.Value;
                string error;
                int count;
                // args is indexed without a length check, so fewer than four arguments end in an
                // IndexOutOfRangeException.
                bridge.Set_Appserver(args[0], args[1]);
                int login = bridge.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + Text(data) + " " + error);
                // Any nonzero login result stops here, so none of the later calls run without a
                // session.
                if (login != 0)
                    return;
                Console.WriteLine("EjecutarSQL: " + bridge.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS clientes (codigo INTEGER, nombre TEXT)" }, out data, out error) + " " + Text(data) + " " + error);
                // count is an out argument and is overwritten by each call, so each line prints
                // the error count of its own call.
                Console.WriteLine("AS_ApplyUpdates: " + Text(bridge.AS_ApplyUpdates("clientes", "1|Ana", 0, out count, ref owner)) + " errors " + count);
                Console.WriteLine("AS_ApplyUpdates: " + Text(bridge.AS_ApplyUpdates("clientes", "2|Luis", 0, out count, ref owner)) + " errors " + count);
                // Records come back as one string with rows separated by '\n', as the tests
                // expect. Replace puts them on one line, for example "1|Ana; 2|Luis".
                Console.WriteLine("AS_GetRecords: " + Text(bridge.AS_GetRecords("clientes", -1, out count, 0, null, ref parameters, ref owner)).Replace("\n", "; ") + " (" + count + " rows)");
                Console.WriteLine("AS_GetProviderNames: " + Text(bridge.AS_GetProviderNames()));
                Console.WriteLine("AS_GetParams: " + Text(bridge.AS_GetParams("clientes", ref owner)));
                Console.WriteLine("AS_RowRequest: " + Text(bridge.AS_RowRequest("clientes", 2, 0, ref owner)));
                Console.WriteLine("AS_DataRequest: " + Text(bridge.AS_DataRequest("clientes", new object[] { "a", 1 })));
                // The single string fills the one ? in the DELETE statement below.
                parameters = "Ana";
                bridge.AS_Execute("clientes", "DELETE FROM clientes WHERE nombre = ?", ref parameters, ref owner);
                Console.WriteLine("AS_Execute: done");
                // The SQL text is element 0 and the values for its ? marks follow it. Here 0 fills
                // "codigo > ?".
                Console.WriteLine("EjecutarSQL: " + bridge.EjecutarSQL(new object[] { "SELECT * FROM clientes WHERE codigo > ?", 0 }, out data, out error) + " " + Text(data) + " " + error);
                Console.WriteLine("Generic: " + bridge.Generic(new object[] { "x", 2 }, out data) + " " + Text(data));
                Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
                bridge.ActualizarSalidas("NOMINA");
                Console.WriteLine("ActualizarSalidas: done");
                // The user code passed here is the login user from args[2].
                bridge.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "", "U", args[2], out data);
                Console.WriteLine("BuscarPathProgramaArreglo: " + Text(data));
                Console.WriteLine("GenerarRMT: " + bridge.GenerarRMT(new object[] { "2026", "12" }));
                bridge.AsignaEmpresa(new object[] { "EMP01" });
                Console.WriteLine("AsignaEmpresa: done");
            }
        }
    }
}
