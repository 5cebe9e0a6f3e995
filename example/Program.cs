// Does the desktop application's part: creates KBiPared, points it at the application server
// (HOST PORT), logs in as USER and makes each public call once.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using KBiParedBD;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Renders a result on one line. Object arrays recurse into braces joined by |, so { 0,
        /// "ok" } prints {0|ok}. Byte arrays are decoded as UTF-8, DBNull is printed by name and
        /// other values go through Convert.ToString.
        /// </summary>
        private static string Texto(object pValor)
        {
            object[] lArr = pValor as object[];
            byte[] lBytes = pValor as byte[];
            if (lArr != null) return "{" + string.Join("|", lArr.Select(Texto)) + "}";
            if (lBytes != null) return "byte[] " + Encoding.UTF8.GetString(lBytes);
            return pValor is DBNull ? "DBNull" : Convert.ToString(pValor);
        }

        /// <summary>
        /// A COMException is printed in place of the result, so the remaining calls still run. Any
        /// other exception ends the program.
        /// </summary>
        private static void Llamar(string pNombre, Func<object> pLlamada)
        {
            try
            {
                Console.WriteLine("{0}: {1}", pNombre, Texto(pLlamada()));
            }
            catch (COMException ex)
            {
                Console.WriteLine("{0}: COMException {1}", pNombre, ex.Message);
            }
        }

        /// <summary>
        /// args holds the host, the port and the user, in that order.
        /// </summary>
        public static void Main(string[] args)
        {
            KBiPared lPared = new KBiPared();
            // These variables are shared by the lambdas below. lOwner carries OwnerData from one
            // AS_ call into the next through ref.
            object lOut = null, lOwner = null, lParams = null;
            string lError = null;
            int lCount = 0;
            lPared.Set_Appserver(args[0], args[1]);
            // Array elements are evaluated left to right, so lOut and lError are read only after
            // ProgramLogin has filled them.
            Llamar("ProgramLogin", () => new object[] { lPared.ProgramLogin(new object[] { args[2], "clave" }, out lOut, out lError), lOut, lError });
            Llamar("Generic", () => new object[] { lPared.Generic(new object[] { "consulta", 7 }, out lOut), lOut });
            Llamar("BuscarFechaServidor", () => lPared.BuscarFechaServidor());
            // Void calls return a fixed word so that Llamar has something to print.
            Llamar("ActualizarSalidas", () => { lPared.ActualizarSalidas("NOM01"); return "hecho"; });
            Llamar("BuscarPathProgramaArreglo", () => { lPared.BuscarPathProgramaArreglo(new object[] { "NOM01", "CON02" }, "modo=1", "A", args[2], out lOut); return lOut; });
            Llamar("GenerarRMT", () => lPared.GenerarRMT(new object[] { "RMT", 2026, 12 }));
            Llamar("AsignaEmpresa", () => { lPared.AsignaEmpresa(new object[] { "EMP01" }); return "hecho"; });
            Llamar("EjecutarSQL", () => new object[] { lPared.EjecutarSQL(new object[] { "select nom_empl from empleados where cod_empr = ?", 10 }, out lOut, out lError), lOut, lError });
            Llamar("AS_GetProviderNames", () => lPared.AS_GetProviderNames());
            Llamar("AS_GetParams", () => new object[] { lPared.AS_GetParams("dspEmpleados", ref lOwner), lOwner });
            // lParams is passed by ref. Set to DBNull.Value here, it reaches the server as one
            // empty string, as the tests show.
            Llamar("AS_GetRecords", () => { lParams = DBNull.Value; return new object[] { lPared.AS_GetRecords("dspEmpleados", -1, out lCount, 0, "select * from empleados", ref lParams, ref lOwner), lCount, lParams }; });
            Llamar("AS_ApplyUpdates", () => new object[] { lPared.AS_ApplyUpdates("dspEmpleados", Encoding.UTF8.GetBytes("delta"), 0, out lCount, ref lOwner), lCount, lOwner });
            Llamar("AS_DataRequest", () => lPared.AS_DataRequest("dspEmpleados", DBNull.Value));
            Llamar("AS_RowRequest", () => lPared.AS_RowRequest("dspEmpleados", Encoding.UTF8.GetBytes("fila 1"), 1, ref lOwner));
            // AS_Execute replaces Params through ref, so what prints is the server's reply, not
            // 10.
            Llamar("AS_Execute", () => { lParams = 10; lPared.AS_Execute("dspEmpleados", "update empleados set activo = 1", ref lParams, ref lOwner); return lParams; });
            lPared.Dispose();
        }
    }
}
