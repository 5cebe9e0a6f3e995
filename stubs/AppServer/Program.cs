// Stand-in for the application server: it hosts the project's own contract
// ServiceReference.IKBiParedWCF with one instance per session, with no database and none of the
// real server's rules. Every reply is computed from the call's input and the session's login and
// company; it prints one line for each call that it receives.
using System;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KBiParedBD.ServiceReference;

namespace AppServer
{
    // Mono's WCF hands the client a FaultException's text only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IKBiParedWCF
    {
        private string gUsuario;
        private string gEmpresa = "";

        /// <summary>
        /// Prints the call with its arguments and, unless it is the login, refuses a session that
        /// has no login yet.
        /// </summary>
        private void Recibir(string pLlamada, params object[] pArgs)
        {
            Console.WriteLine("{0}({1})", pLlamada, string.Join(", ", pArgs.Select(Texto)));
            if (gUsuario == null && pLlamada != "ProgramLogin")
            {
                throw new FaultException(pLlamada + ": la sesión no tiene login");
            }
        }

        private static string Texto(object pValor)
        {
            object[] lArr = pValor as object[];
            byte[] lBytes = pValor as byte[];
            if (lArr != null) return "{" + string.Join("|", lArr.Select(Texto)) + "}";
            if (lBytes != null) return Encoding.UTF8.GetString(lBytes);
            return Convert.ToString(pValor);
        }

        private static void Requerido(string pValor, string pNombre)
        {
            if (string.IsNullOrEmpty(pValor)) throw new FaultException("Falta " + pNombre);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("ProgramLogin", pDataIN);
            string lUsuario = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (lUsuario == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario no válido";
                return 1;
            }
            gUsuario = lUsuario;
            pDataOUT = new object[] { "Bienvenido " + lUsuario, pDataIN.Length };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibir("Generic", pDataIN);
            pDataOUT = new object[] { gUsuario, Texto(pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibir("ActualizarSalidas", pStCodProg);
            Requerido(pStCodProg, "el código del programa");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)string.Format("{0}/{1}/{2}?{3}", pStTipUsua, pStCodUsua, p, pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibir("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibir("AsignaEmpresa", pDataIN);
            gEmpresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("EjecutarSQL", pDataIN);
            string lSql = Convert.ToString(pDataIN[0]);
            Requerido(lSql, "el SQL");
            pDataOUT = new object[] { gUsuario, gEmpresa, lSql, Texto(pDataIN.Skip(1).ToArray()) };
            pStError = "";
            return pDataIN.Length - 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            byte[] lDelta = Delta as byte[];
            ErrorCount = lDelta == null || lDelta.Length == 0 ? 1 : 0;
            OwnerData = lDelta == null ? 0 : lDelta.Length;
            return ErrorCount == 0 ? null : Encoding.UTF8.GetBytes(ProviderName + ": delta vacío");
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibir("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return Encoding.UTF8.GetBytes(string.Format("{0}:{1}:{2}:{3}", gEmpresa, ProviderName, CommandText, Texto(Params)));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibir("AS_DataRequest", ProviderName, Data);
            return ProviderName + ":" + Texto(Data);
        }

        public object AS_GetProviderNames()
        {
            Recibir("AS_GetProviderNames");
            return "dsp" + gUsuario + ",dsp" + gEmpresa;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibir("AS_GetParams", ProviderName, OwnerData);
            OwnerData = gUsuario;
            return ProviderName + ":" + gEmpresa;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibir("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Encoding.UTF8.GetBytes(string.Format("{0}:{1}:{2}", ProviderName, RequestType, Texto(Row)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibir("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Requerido(CommandText, "el CommandText");
            Params = ProviderName + ":" + CommandText + ":" + Texto(Params);
        }
    }

    public static class Programa
    {
        /// <summary>
        /// Opens the host at net.tcp://localhost:pPuerto/IKBiParedWCF, the address ServiceWrapper builds.
        /// </summary>
        public static ServiceHost Abrir(int pPuerto)
        {
            ServiceHost lHost = new ServiceHost(typeof(ServidorAplicacion));
            lHost.AddServiceEndpoint(typeof(IKBiParedWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + pPuerto + "/" + typeof(IKBiParedWCF).Name);
            lHost.Open();
            return lHost;
        }

        public static void Main(string[] args)
        {
            ServiceHost lHost = Abrir(int.Parse(args[0]));
            Console.WriteLine("Servidor en net.tcp://localhost:{0}/IKBiParedWCF; Enter para terminar", args[0]);
            Console.ReadLine();
            lHost.Close();
        }
    }
}
