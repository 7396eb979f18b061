// Does a COM client's part: holds a KCoMonit through IKCoMonit and IAppServer and calls each member once.
using System;
using System.Runtime.InteropServices;
using KCoMonitBD;
using Midas;

class Ejemplo
{
    static int Main(string[] args)
    {
        // One object serves both roles: monit for the login and business calls, servidor for the
        // data-provider calls.
        KCoMonit objeto = new KCoMonit();
        IKCoMonit monit = objeto;
        IAppServer servidor = objeto;
        try
        {
            // args must hold at least host, port and user; the catch below handles only
            // COMException.
            monit.Set_Appserver(args[0], args[1]);
            object salida, owner = "", parametros = "";
            string error;
            int errores, registros;
            // A result of 1 means the login was refused, and error then holds the reason; the
            // program exits with 1.
            if (monit.ProgramLogin(new object[] { args[2], "" }, out salida, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            // After a successful login salida holds an object array, so the cast is needed to join
            // it.
            Console.WriteLine("ProgramLogin: " + string.Join(",", (object[])salida));
            // The fourth argument is optional and, when given, sets the session's company.
            if (args.Length > 3)
                monit.AsignaEmpresa(new object[] { args[3] });
            Console.WriteLine("BuscarFechaServidor: " + monit.BuscarFechaServidor());
            Console.WriteLine("Generic: " + monit.Generic(new object[] { "a", "b" }, out salida) + " " + string.Join(",", (object[])salida));
            monit.ActualizarSalidas("PRG01");
            Console.WriteLine("ActualizarSalidas: PRG01");
            // The user given at login is also the user code sent here.
            monit.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "-x", "A", args[2], out salida);
            Console.WriteLine("BuscarPathProgramaArreglo: " + string.Join(",", (object[])salida));
            Console.WriteLine("GenerarRMT: " + monit.GenerarRMT(new object[] { "r1", "r2", "r3" }));
            Console.WriteLine("EjecutarSQL: " + monit.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error) + " " + string.Join(",", (object[])salida));
            // Two updates go to "clientes"; only the second one's result and error count are
            // printed.
            servidor.AS_ApplyUpdates("clientes", "fila 1", 0, out errores, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + servidor.AS_ApplyUpdates("clientes", "fila 2", 0, out errores, ref owner) + " " + errores);
            servidor.AS_Execute("clientes", "fila 3", ref parametros, ref owner);
            Console.WriteLine("AS_Execute: fila 3");
            // A count of -1 asks for every row of the provider.
            object filas = servidor.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref owner);
            // Rows may contain line breaks, which are turned into "|" to keep the output on one
            // line.
            Console.WriteLine("AS_GetRecords: " + registros + " " + filas.ToString().Replace("\n", "|"));
            Console.WriteLine("AS_GetProviderNames: " + servidor.AS_GetProviderNames());
            Console.WriteLine("AS_GetParams: " + servidor.AS_GetParams("clientes", ref owner));
            Console.WriteLine("AS_DataRequest: " + servidor.AS_DataRequest("clientes", new object[] { "x", "y" }));
            Console.WriteLine("AS_RowRequest: " + servidor.AS_RowRequest("clientes", "fila 1", 0, ref owner));
            // Reached only when every call succeeded.
            objeto.Dispose();
            return 0;
        }
        catch (COMException ex)
        {
            // Server faults and channel failures both reach the caller as COMException.
            Console.WriteLine(ex.Message);
            return 1;
        }
    }
}
