/*
 * Runs xUnit tests of the KCoMonit client against the in-process KCoMonitWCF server. The static
 * constructor sends Console output into a shared StringWriter so tests can read the server's log
 * lines, and it opens that server on port 8761 once. xUnit builds a fresh KCoMonitTests instance
 * per test, so each test gets its own client logged in as "ana" through Conectar, which Dispose
 * closes again. Provider rows live in the server for as long as it runs, so each test uses its own
 * provider name. ReconexionTests starts its own host on another port, restarts it and checks how
 * the clients recover.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using Xunit;
using Servidor = KCoMonitWCF.KCoMonitWCF;

namespace KCoMonitBD.Tests
{
    public class KCoMonitTests : IDisposable
    {
        /// <summary>
        /// ReconexionTests uses 8762, so closing and reopening its host never touches the server
        /// these tests share.
        /// </summary>
        const string Puerto = "8761";
        /// <summary>
        /// Static so that one log gathers the server's Console lines from every session and every
        /// test.
        /// </summary>
        static readonly StringWriter registro = new StringWriter();
        // Each test closes its client, so that the server's session limit is never reached.
        readonly KCoMonit monit = Conectar(Puerto, "ana");
        /// <summary>
        /// The same client object seen through IAppServer, so AS_ calls use that interface's
        /// signatures, such as Params as ref object.
        /// </summary>
        IAppServer servidor { get { return monit; } }
        /// <summary>
        /// Targets for the ref and out arguments; each test starts with fresh values because xUnit
        /// builds a new instance for every test.
        /// </summary>
        object owner = "", parametros = "", salida;
        string error;
        int cuenta;

        static KCoMonitTests()
        {
            // Synchronized because server sessions may write from different threads while tests
            // read the log.
            Console.SetOut(TextWriter.Synchronized(registro));
            // The returned host is not kept, so this server stays open until the test process
            // ends.
            Servidor.Abrir(Puerto);
        }

        public void Dispose()
        {
            monit.Dispose();
        }

        /// <summary>
        /// Internal static so ReconexionTests can reuse it; a successful login answers 0 and echoes
        /// the user back as the only item of salida.
        /// </summary>
        internal static KCoMonit Conectar(string puerto, string usuario)
        {
            KCoMonit monit = new KCoMonit();
            monit.Set_Appserver("localhost", puerto);
            object salida;
            string error;
            Assert.Equal(0, monit.ProgramLogin(new object[] { usuario, "" }, out salida, out error));
            Assert.Equal(new object[] { usuario }, (object[])salida);
            return monit;
        }

        [Fact]
        public void ProgramLogin_devuelve_1_y_el_error_sin_usuario()
        {
            // A client that never logs in, disposed by the using block.
            using (KCoMonit otro = new KCoMonit())
            {
                otro.Set_Appserver("localhost", Puerto);
                // An empty user name is refused with code 1 and the error text.
                Assert.Equal(1, otro.ProgramLogin(new object[] { "", "" }, out salida, out error));
                Assert.Equal("Usuario no informado", error);
            }
        }

        [Fact]
        public void Generic_envia_los_datos_y_DBNull_como_vacio()
        {
            // Two inputs give 2, and the output puts the session's user "ana" and company "" (none
            // assigned yet) ahead of the data.
            Assert.Equal(2, monit.Generic(new object[] { "a", "b" }, out salida));
            Assert.Equal(new object[] { "ana", "", "a", "b" }, (object[])salida);
            // DBNull arrives as one empty item: the count is 1 and the output ends in "".
            Assert.Equal(1, monit.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "ana", "", "" }, (object[])salida);
        }

        [Fact]
        public void AsignaEmpresa_fija_la_empresa_de_la_sesion()
        {
            // The company is kept in the session, so the next Generic call, given no data, returns
            // only user and company.
            monit.AsignaEmpresa(new object[] { "EMP1" });
            monit.Generic(new object[0], out salida);
            Assert.Equal(new object[] { "ana", "EMP1" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            // A one-minute margin either side allows for the time taken by the call.
            Assert.InRange(monit.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_llega_al_servidor()
        {
            monit.ActualizarSalidas("PRG-SALIDA");
            // ActualizarSalidas returns nothing, so the server's log line is the only proof the
            // call arrived.
            Assert.Contains("ActualizarSalidas(PRG-SALIDA)", registro.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_una_ruta_por_programa()
        {
            monit.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out salida);
            // Each code becomes "programas/" + code + ".exe " + params, e.g. P1 with -x gives
            // "programas/P1.exe -x".
            Assert.Equal(new object[] { "programas/P1.exe -x", "programas/P2.exe -x" }, (object[])salida);
        }

        [Fact]
        public void GenerarRMT_devuelve_el_resultado_y_un_valor_sin_arreglo_es_InvalidCastException()
        {
            Assert.Equal(3, monit.GenerarRMT(new object[] { "r1", "r2", "r3" }));
            // A plain string where an array is expected comes back as a COMException whose message
            // names InvalidCastException.
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(() => monit.GenerarRMT("r1")).Message);
        }

        [Fact]
        public void EjecutarSQL_devuelve_el_resultado_del_servidor()
        {
            Assert.Equal(0, monit.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])salida);
            Assert.Equal("", error);
            // A statement whose reply times out may have run on the server, so it is not sent again.
            FieldInfo canal = typeof(KCoMonit).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
            ((IContextChannel)canal.GetValue(monit)).OperationTimeout = TimeSpan.FromSeconds(1);
            // With the timeout cut to one second through the private field "com", the server's
            // three-second wait runs past it, and the client reports an error ending in this text.
            Assert.EndsWith("por favor ingrese nuevamente", Assert.Throws<COMException>(
                () => monit.EjecutarSQL(new object[] { "WAITFOR DELAY '00:00:03'" }, out salida, out error)).Message);
        }

        [Fact]
        public void AS_ApplyUpdates_guarda_la_fila_y_devuelve_DBNull()
        {
            // The server answers null, which the client returns as DBNull.Value.
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("aplicar", "fila 1", 0, out cuenta, ref owner));
            Assert.Equal(0, cuenta);
            // A count of -1 returns every row; this provider holds only "fila 1".
            Assert.Equal("fila 1", servidor.AS_GetRecords("aplicar", -1, out cuenta, 0, "", ref parametros, ref owner));
        }

        [Fact]
        public void AS_GetRecords_envia_el_comando_y_los_parametros_normalizados()
        {
            servidor.AS_ApplyUpdates("registros", "fila 1", 0, out cuenta, ref owner);
            servidor.AS_ApplyUpdates("registros", "fila 2", 0, out cuenta, ref owner);
            parametros = "p1";
            // A count of 1 takes only the first of the two rows, so cuenta is 1.
            Assert.Equal("fila 1", servidor.AS_GetRecords("registros", 1, out cuenta, 0, null, ref parametros, ref owner));
            Assert.Equal(1, cuenta);
            // The ref parameters come back as an empty string, not as "p1".
            Assert.Equal("", parametros);
            // The empty slot shows the null command text reached the server as an empty string
            // rather than null, and [p1] shows the single parameter was sent wrapped in an array.
            Assert.Contains("AS_GetRecords(registros, 1, 0, , [p1])", registro.ToString());
        }

        [Fact]
        public void AS_Execute_guarda_el_comando()
        {
            servidor.AS_Execute("ejecutar", "UPDATE t", ref parametros, ref owner);
            // AS_Execute stores the command text as a row of its provider, so reading the rows
            // returns it.
            Assert.Equal("UPDATE t", servidor.AS_GetRecords("ejecutar", -1, out cuenta, 0, "", ref parametros, ref owner));
        }

        [Fact]
        public void AS_GetProviderNames_lista_los_proveedores()
        {
            servidor.AS_Execute("nombres", "x", ref parametros, ref owner);
            // Names come joined by commas, and other tests may have added providers, so only
            // membership is checked.
            Assert.Contains("nombres", ((string)servidor.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetParams_cuenta_las_filas_y_un_fallo_del_servidor_es_COMException()
        {
            servidor.AS_Execute("params", "x", ref parametros, ref owner);
            servidor.AS_Execute("params", "y", ref parametros, ref owner);
            // Two AS_Execute calls leave two rows, so the count is 2.
            Assert.Equal(2, servidor.AS_GetParams("params", ref owner));
            // A provider that does not exist raises a server fault, which the client gives back as
            // a COMException carrying the fault text.
            Assert.Equal("Proveedor desconocido: nada", Assert.Throws<COMException>(() => servidor.AS_GetParams("nada", ref owner)).Message);
        }

        [Fact]
        public void AS_DataRequest_envia_los_datos_y_DBNull_como_vacio()
        {
            servidor.AS_Execute("datos", "x", ref parametros, ref owner);
            Assert.Equal("x,y", servidor.AS_DataRequest("datos", new object[] { "x", "y" }));
            // DBNull data gives an empty reply.
            Assert.Equal("", servidor.AS_DataRequest("datos", DBNull.Value));
        }

        [Fact]
        public void AS_RowRequest_devuelve_la_fila()
        {
            servidor.AS_Execute("filas", "x", ref parametros, ref owner);
            // The row sent is echoed back unchanged.
            Assert.Equal("fila 7", servidor.AS_RowRequest("filas", "fila 7", 0, ref owner));
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            monit.Dispose();
            // Once the channel is closed, any further call fails with a COMException.
            Assert.Throws<COMException>(() => monit.BuscarFechaServidor());
        }
    }

    /// <summary>
    /// Runs on its own port so this test can close and reopen its host without disturbing
    /// KCoMonitTests.
    /// </summary>
    public class ReconexionTests
    {
        const string Puerto = "8762";

        [Fact]
        public void Tras_reiniciar_el_servidor_reconectan_repiten_el_login_y_Generic_no()
        {
            // Four clients log in as u1 to u4 before the restart, then the host is closed and a
            // new one opened, which ends all their sessions.
            ServiceHost host = Servidor.Abrir(Puerto);
            KCoMonit aplicar = KCoMonitTests.Conectar(Puerto, "u1"), registros = KCoMonitTests.Conectar(Puerto, "u2"),
                sql = KCoMonitTests.Conectar(Puerto, "u3"), generico = KCoMonitTests.Conectar(Puerto, "u4");
            host.Close();
            host = Servidor.Abrir(Puerto);
            try
            {
                object owner = "", parametros = "", salida;
                string error;
                int cuenta;
                // Mono reports the lost connection as a timeout: these two reconnect, fail and go through next time.
                Assert.Throws<COMException>(() => aplicar.AS_ApplyUpdates("reinicio", "fila", 0, out cuenta, ref owner));
                // The retry reconnects and succeeds, returning DBNull as before.
                Assert.Equal(DBNull.Value, aplicar.AS_ApplyUpdates("reinicio", "fila", 0, out cuenta, ref owner));
                // The row that aplicar stored after the restart is visible to another client,
                // since rows are kept per provider, not per session.
                Assert.Equal("fila", registros.AS_GetRecords("reinicio", -1, out cuenta, 0, "", ref parametros, ref owner));
                // The same pattern as aplicar: the first SQL call after the restart fails and the
                // second goes through.
                Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out error));
                Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out error));
                Assert.Equal(new object[] { "SELECT 2" }, (object[])salida);
                // Each client's new session must know its user again, e.g. i = 0 checks that
                // aplicar's session reports "u1", which shows the login was repeated on reconnect.
                KCoMonit[] reconectados = { aplicar, registros, sql };
                for (int i = 0; i < reconectados.Length; i++)
                {
                    reconectados[i].Generic(new object[0], out salida);
                    Assert.Equal("u" + (i + 1), ((object[])salida)[0]);
                }
                // generico's first call after the restart is Generic, which is not retried; it
                // fails with the inactivity message.
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
                    Assert.Throws<COMException>(() => generico.Generic(new object[0], out salida)).Message);
            }
            finally
            {
                // Closing in finally frees port 8762 even when an assertion fails.
                host.Close();
            }
        }
    }
}
