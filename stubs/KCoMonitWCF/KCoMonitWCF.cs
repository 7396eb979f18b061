// Stand-in for the application server: it hosts IKCoMonitWCF over net.tcp and answers every call
// from what it is sent, the session's user and company, and the providers' rows kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KCoMonitBD.ServiceReference;

namespace KCoMonitWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KCoMonitWCF : IKCoMonitWCF
    {
        // Shared by all sessions: each provider's name with its rows.
        static readonly Dictionary<String, List<String>> proveedores = new Dictionary<String, List<String>>();
        String usuario = "";
        String empresa = "";

        public static ServiceHost Abrir(String puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KCoMonitWCF));
            host.AddServiceEndpoint(typeof(IKCoMonitWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/KCoMonitWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            String puerto = args.Length > 0 ? args[0] : "8733";
            Abrir(puerto);
            Console.WriteLine("KCoMonitWCF listening on net.tcp://localhost:" + puerto + "/KCoMonitWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        static void Log(String operacion, params object[] entradas)
        {
            Console.WriteLine(operacion + "(" + String.Join(", ", entradas.Select(Texto)) + ")");
        }

        static String Texto(object valor)
        {
            if (valor == null)
                return "null";
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "[" + String.Join(", ", arreglo.Select(Texto)) + "]";
        }

        static List<String> Filas(String proveedor, bool crear = false)
        {
            List<String> filas;
            proveedor = proveedor ?? "";
            if (!proveedores.TryGetValue(proveedor, out filas))
            {
                if (!crear)
                    throw new FaultException("Proveedor desconocido: " + proveedor);
                proveedores[proveedor] = filas = new List<String>();
            }
            return filas;
        }

        public object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (proveedores)
                Filas(ProviderName, true).Add(Texto(Delta));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            lock (proveedores)
            {
                List<String> filas = Filas(ProviderName);
                List<String> leidas = Count == -1 ? filas : filas.Take(Count).ToList();
                RecsOut = leidas.Count;
                return String.Join("\n", leidas);
            }
        }

        public object AS_DataRequest(String ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            lock (proveedores)
                Filas(ProviderName);
            return String.Join(",", Data.Select(Texto));
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            lock (proveedores)
                return String.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            lock (proveedores)
                return Filas(ProviderName).Count;
        }

        public object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            lock (proveedores)
                Filas(ProviderName);
            return Row;
        }

        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params);
            lock (proveedores)
                Filas(ProviderName, true).Add(CommandText);
        }

        public Int32 ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out String pStError)
        {
            Log("ProgramLogin", (object)pDataIN);
            String usuarioIN = Primero(pDataIN);
            if (usuarioIN != "")
                usuario = usuarioIN;
            return Responder(usuarioIN, "Usuario no informado", out pDataOUT, out pStError);
        }

        static String Primero(Object[] pDataIN)
        {
            return pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
        }

        // An empty value returns 1 with the error text; any other returns 0 and comes back in pDataOUT.
        static Int32 Responder(String valor, String errorVacio, out Object[] pDataOUT, out String pStError)
        {
            pDataOUT = valor == "" ? new Object[0] : new Object[] { valor };
            pStError = valor == "" ? errorVacio : "";
            return valor == "" ? 1 : 0;
        }

        public Int32 Generic(Object[] pDataIN, out Object[] pDataOUT)
        {
            Log("Generic", (object)pDataIN);
            pDataOUT = new Object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(Object[] pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(codigo => (Object)("programas/" + codigo + ".exe " + pStParams)).ToArray();
        }

        public Int32 GenerarRMT(Object[] pDataIN)
        {
            Log("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(Object[] pDataIN)
        {
            Log("AsignaEmpresa", (object)pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public Int32 EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out String pStError)
        {
            Log("EjecutarSQL", (object)pDataIN);
            String sentencia = Primero(pDataIN);
            // WAITFOR DELAY 'hh:mm:ss' waits that long before answering.
            TimeSpan espera;
            if (sentencia.StartsWith("WAITFOR DELAY ") && TimeSpan.TryParse(sentencia.Substring(14).Trim('\''), out espera))
                Thread.Sleep(espera);
            return Responder(sentencia, "Sentencia SQL vacía", out pDataOUT, out pStError);
        }
    }
}
