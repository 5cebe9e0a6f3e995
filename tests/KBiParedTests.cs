using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using AppServer;
using Xunit;

namespace KBiParedBD.Tests
{
    /// <summary>
    /// Drives KBiPared as the desktop application does, against the stand-in application server
    /// hosted on a free localhost port, after Set_Appserver and a login as "ana".
    /// </summary>
    public class KBiParedTests : IDisposable
    {
        /// <summary>
        /// The asserts compare against this text after removing every double space from the
        /// COMException message, with the type name System.TimeoutException in front of it.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly int gPuerto;
        private ServiceHost gHost;
        private readonly KBiPared gPared = new KBiPared();
        private object gOut, gOwner;
        private string gError;
        private int gCount;

        public KBiParedTests()
        {
            // Port 0 makes the OS choose a free port. The listener is stopped at once so that the
            // host can bind that port.
            TcpListener lLibre = new TcpListener(IPAddress.Loopback, 0);
            lLibre.Start();
            gPuerto = ((IPEndPoint)lLibre.LocalEndpoint).Port;
            lLibre.Stop();
            gHost = Programa.Abrir(gPuerto);
            Conectar();
        }

        private void Conectar()
        {
            gPared.Set_Appserver("localhost", gPuerto.ToString());
            gPared.ProgramLogin(new object[] { "ana" }, out gOut, out gError);
        }

        public void Dispose()
        {
            gPared.Dispose();
            // Abort ends the host at once, without waiting for open sessions to close.
            gHost.Abort();
        }

        /// <summary>
        /// Cae la conexión: el servidor se cierra y se abre de nuevo en el mismo puerto.
        /// </summary>
        private void Reiniciar()
        {
            // Closing ends every session, so the client's channel stops working. The new host
            // starts per-session instances with no user and no company.
            gHost.Close();
            gHost = Programa.Abrir(gPuerto);
        }

        private static string Texto(object pPaquete)
        {
            // Only for replies that are byte arrays. Any other type throws InvalidCastException.
            return Encoding.UTF8.GetString((byte[])pPaquete);
        }

        [Fact]
        public void ProgramLogin()
        {
            Assert.Equal(0, gPared.ProgramLogin(new object[] { "luis", "clave" }, out gOut, out gError));
            Assert.Equal(new object[] { "Bienvenido luis", 2 }, gOut);
            Assert.Equal("", gError);
        }

        [Fact]
        public void Generic()
        {
            Assert.Equal(2, gPared.Generic(new object[] { "consulta", 7 }, out gOut));
            // The reply holds the session's user and the input rendered as {consulta|7}. The
            // return value 2 is the number of items sent.
            Assert.Equal(new object[] { "ana", "{consulta|7}" }, gOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Assert.InRange(gPared.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_YUnaFallaDelServidorEsCOMExceptionConSuMensaje()
        {
            gPared.ActualizarSalidas("NOM01");
            Assert.Equal("Falta el código del programa", Assert.Throws<COMException>(() => gPared.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            gPared.BuscarPathProgramaArreglo(new object[] { "NOM01", "CON02" }, "modo=1", "A", "ana", out gOut);
            Assert.Equal(new object[] { "A/ana/NOM01?modo=1", "A/ana/CON02?modo=1" }, gOut);
        }

        [Fact]
        public void GenerarRMT()
        {
            Assert.Equal(3, gPared.GenerarRMT(new object[] { "RMT", 2026, 12 }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            gPared.AsignaEmpresa(new object[] { "EMP01" });
            gPared.EjecutarSQL(new object[] { "select 1" }, out gOut, out gError);
            // Index 1 of EjecutarSQL's reply is the session's company, which shows that
            // AsignaEmpresa stored it.
            Assert.Equal("EMP01", ((object[])gOut)[1]);
        }

        [Fact]
        public void EjecutarSQL()
        {
            Assert.Equal(1, gPared.EjecutarSQL(new object[] { "select nombre from empleados where id = ?", 10 }, out gOut, out gError));
            // The company is empty because this test assigns none. The items after the SQL come
            // back rendered as {10}, and the return value 1 counts them.
            Assert.Equal(new object[] { "ana", "", "select nombre from empleados where id = ?", "{10}" }, gOut);
            Assert.Equal("", gError);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            // With no company assigned, the second name is just dsp.
            Assert.Equal("dspana,dsp", gPared.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams()
        {
            Assert.Equal("dspEmpleados:", gPared.AS_GetParams("dspEmpleados", ref gOwner));
            // OwnerData comes back through ref holding the logged-in user.
            Assert.Equal("ana", gOwner);
        }

        [Fact]
        public void AS_GetRecords_EnvuelveUnParamsEscalarYLoDevuelveVacio()
        {
            object lParams = 5;
            object lPaquete = gPared.AS_GetRecords("dspEmpleados", -1, out gCount, 0, "select * from empleados", ref lParams, ref gOwner);
            // The scalar 5 reaches the server as a one-item array, which gives {5} and a count of
            // 1. The empty company gives the leading colon.
            Assert.Equal(":dspEmpleados:select * from empleados:{5}", Texto(lPaquete));
            Assert.Equal(1, gCount);
            Assert.Equal("", lParams);
        }

        [Fact]
        public void AS_ApplyUpdates_UnaRespuestaNulaEsDBNull()
        {
            Assert.Equal(DBNull.Value, gPared.AS_ApplyUpdates("dspEmpleados", new byte[] { 1, 2, 3 }, 0, out gCount, ref gOwner));
            Assert.Equal(0, gCount);
            Assert.Equal(3, gOwner);
        }

        [Fact]
        public void AS_DataRequest()
        {
            Assert.Equal("dspEmpleados:{a|1}", gPared.AS_DataRequest("dspEmpleados", new object[] { "a", 1 }));
        }

        [Fact]
        public void AS_RowRequest()
        {
            Assert.Equal("dspEmpleados:2:fila", Texto(gPared.AS_RowRequest("dspEmpleados", Encoding.UTF8.GetBytes("fila"), 2, ref gOwner)));
        }

        [Fact]
        public void AS_Execute()
        {
            object lParams = 10;
            gPared.AS_Execute("dspEmpleados", "update empleados set activo = 1", ref lParams, ref gOwner);
            Assert.Equal("dspEmpleados:update empleados set activo = 1:10", lParams);
        }

        [Fact]
        public void Dispose_CierraElCanalYNoHaceNadaAntesDeSetAppserver()
        {
            // A KBiPared that never had Set_Appserver can be disposed without an exception.
            new KBiPared().Dispose();
            gPared.Dispose();
            // After Dispose, a call fails with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => gPared.GenerarRMT(new object[0])).Message);
        }

        [Fact]
        public void DBNullSeEnviaComoUnaCadenaVacia()
        {
            object lParams = DBNull.Value;
            // DBNull arrives as a one-item array holding an empty string. That item renders as {},
            // and Generic returns 1, not 0.
            Assert.Equal(1, gPared.Generic(DBNull.Value, out gOut));
            Assert.Equal("{}", ((object[])gOut)[1]);
            Assert.Equal("dspEmpleados:{}", gPared.AS_DataRequest("dspEmpleados", DBNull.Value));
            Assert.Equal(":dspEmpleados:select:{}", Texto(gPared.AS_GetRecords("dspEmpleados", -1, out gCount, 0, "select", ref lParams, ref gOwner)));
        }

        [Fact]
        public void UnValorQueNoEsArregloEsCOMExceptionConInvalidCastException()
        {
            // A string where an array is expected is not wrapped. The call fails with a
            // COMException naming InvalidCastException.
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => gPared.GenerarRMT("RMT")).Message);
        }

        [Fact]
        public void TrasCaerLaConexion_LasLlamadasQueReintentanRepitenElLogin()
        {
            object lParams = 1;
            Reiniciar();
            // Both calls succeed after the drop, and the reply contains "ana". So the client
            // opened a new session, logged in again and repeated the call.
            Assert.NotNull(gPared.AS_GetRecords("dspEmpleados", -1, out gCount, 0, "select", ref lParams, ref gOwner));
            Assert.Equal("dspana,dsp", gPared.AS_GetProviderNames());
        }

        /// <summary>
        /// Aquí la caída llega como TimeoutException, la misma que da un servidor que aún ejecuta:
        /// la escritura no se reenvía, pero el canal se rehace con el login.
        /// </summary>
        [Fact]
        public void TrasUnTimeout_LasEscriturasNoSeReenvianYElCanalSeRehace()
        {
            // Neither write is sent again after the drop. The read that follows succeeds with
            // "ana", which shows that the channel was rebuilt with the login.
            Action[] lLlamadas =
            {
                () => gPared.EjecutarSQL(new object[] { "update empleados set activo = 1" }, out gOut, out gError),
                () => gPared.AS_ApplyUpdates("dspEmpleados", new byte[] { 1 }, 0, out gCount, ref gOwner),
            };
            foreach (Action lLlamada in lLlamadas)
            {
                Reiniciar();
                Assert.Equal("System.TimeoutException" + Inactividad, Assert.Throws<COMException>(lLlamada).Message.Replace("  ", ""));
                Assert.Equal("dspana,dsp", gPared.AS_GetProviderNames());
            }
        }

        [Fact]
        public void TrasCaerLaConexion_LasDemasLlamadasSonCOMExceptionDeInactividad()
        {
            object lParams = 1;
            Action[] lLlamadas =
            {
                () => gPared.Generic(new object[] { "a" }, out gOut),
                () => gPared.BuscarFechaServidor(),
                () => gPared.ActualizarSalidas("NOM01"),
                () => gPared.BuscarPathProgramaArreglo(new object[] { "NOM01" }, "", "A", "ana", out gOut),
                () => gPared.GenerarRMT(new object[] { "RMT" }),
                () => gPared.AsignaEmpresa(new object[] { "EMP01" }),
                () => gPared.AS_DataRequest("dspEmpleados", DBNull.Value),
                () => gPared.AS_GetProviderNames(),
                () => gPared.AS_GetParams("dspEmpleados", ref gOwner),
                () => gPared.AS_RowRequest("dspEmpleados", new byte[] { 1 }, 1, ref gOwner),
                () => gPared.AS_Execute("dspEmpleados", "update", ref lParams, ref gOwner),
            };
            foreach (Action lLlamada in lLlamadas)
            {
                // Conectar gives the client a fresh session before each drop, so each call meets a
                // drop of its own.
                Conectar();
                Reiniciar();
                Assert.Equal("System.TimeoutException" + Inactividad, Assert.Throws<COMException>(lLlamada).Message.Replace("  ", ""));
            }
        }

        [Fact]
        public void ProgramLogin_TrasCaerLaConexionDevuelveCeroYElError()
        {
            Reiniciar();
            Assert.Equal(0, gPared.ProgramLogin(new object[] { "ana" }, out gOut, out gError));
            // On a dropped connection ProgramLogin does not throw. It returns 0, with 0 in the out
            // value and a non-empty error text.
            Assert.Equal(0, gOut);
            Assert.NotEmpty(gError);
        }

        [Fact]
        public void UnLoginRepetidoQueElServidorRechazaEsCOMExceptionConSuTexto()
        {
            Assert.Equal(1, gPared.ProgramLogin(new object[] { "" }, out gOut, out gError));
            Reiniciar();
            // After the drop the client repeats the last login, which is now the refused one. The
            // refusal's error text becomes the COMException message of the call.
            Assert.Equal("Usuario no válido", Assert.Throws<COMException>(() => gPared.EjecutarSQL(new object[] { "select 1" }, out gOut, out gError)).Message);
        }
    }
}
