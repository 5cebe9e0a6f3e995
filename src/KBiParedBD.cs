using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KBiParedBD
{

    /// <summary>
    /// This is the COM interface the desktop application calls for login, generic calls, SQL and
    /// company selection. The GUID identifies it to COM clients, so changing it breaks existing
    /// registrations.
    /// </summary>
    [ComVisible(true)]
    [Guid("8421819A-0D15-435F-B901-E4B93386933F")]
    public interface IKBiPared
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// KBiPared is registered under this ProgId with an AutoDual class interface. It forwards both
    /// the Midas.IAppServer calls and the IKBiPared calls to one service channel held in com.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BB9EF5BB-08F1-4B2F-BFD6-E083B399FF3A")]
    [ProgId("KBiParedBD.KBiPared")]
    public class KBiPared : IKBiPared, Midas.IAppServer, IDisposable
    {
        ServiceReference.IKBiParedWCF com;

        private object g_data_in;

        private object g_data_out;
        private string g_Txterror;
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// This is the user-facing text appended to the exception type name when a call fails on
        /// communication or timeout and is not retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Constructor

        public KBiPared()
        {
        }
        #endregion

        #region métodos auxiliares
        /// <summary>
        /// The contract uses SessionMode.Required, so login state lives in the server session tied
        /// to one channel. A new channel starts a new session, which is why the login is replayed
        /// right after it is built. This needs Set_Appserver and ProgramLogin to have run at least
        /// once, because it reuses the address values and login payload they stored.
        /// </summary>
        private void InicializaServer()
        {
            //me toca crear una conexión nueva
            Set_Appserver(g_servidor, g_puerto);
            int rc;
            rc = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // InicializaServer raises COMException only when the replayed login returns 1.
            // ProgramLogin itself returns 0 on communication or timeout errors, so a login that
            // cannot reach the server does not throw here, and the caller's retry then runs
            // against the new channel.
            if (rc == 1) { throw new System.Runtime.InteropServices.COMException(g_Txterror); }
        }
        #endregion

        #region IAppserver members
        /// <summary>
        /// AS_ApplyUpdates converts server faults to COMException. On a dropped connection it
        /// reconnects and retries once. On a timeout it reconnects but does not re-send the delta,
        /// which the server may already have applied, and raises the inactivity text. Any other
        /// exception becomes a COMException whose text starts with the exception type name.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object lObjRetorno;

            try
            {
                lObjRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is turned into DBNull.Value so the COM caller receives an empty
                // variant rather than a null reference.
                if (lObjRetorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lObjRetorno;
                }
            }
            catch (FaultException ex)
            {
                // fallas dentro del servidor, ej, sql exceptions
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //se cayó la comunicación
                //creo un nuevo canal nuevamente
                InicializaServer();
                //ya estoy corrigiendo mi excepción, 
                lObjRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lObjRetorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lObjRetorno;
                }
            }
            catch (TimeoutException ex)
            {
                // el servidor se demora mucho en responder, pero pudo aplicar el delta: no se reenvía
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// AS_GetRecords normalises CommandText and Params into the shapes the service contract
        /// needs. On a dropped connection or a timeout it reconnects and retries once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A DBNull Params becomes "" and then goes through the else branch below. For example,
            // Params = DBNull becomes { "" }, and Params = 5 becomes { 5 }. An array is passed on
            // as it is.
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";

            object[] lArrParams;
            // The service takes Params as object[], so any scalar is wrapped in a one-element
            // array before the call.
            if (Params is object[] && !(Params is System.DBNull))
            {
                lArrParams = (object[])Params;
            }
            else
            {
                lArrParams = new object[1];
                lArrParams[0] = Params;
            }

            object lObjRetorno;

            try
            {
                lObjRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lArrParams, ref OwnerData);
                // por reglas de COM retornar null para un parámetro siempre va contra la regla de que cualquier
                // parámetro modificado en un objeto retornado siempre va modificado en la otra capa
                // por lo tanto no se puede retornar nothing aquí, es necesario retornar una cadena vacía
                Params = "";
                return lObjRetorno;
            }
            catch (FaultException ex)
            {
                // fallas dentro del servidor, ej, sql exceptions
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //se cayó la comunicación
                //creo un nuevo canal nuevamente
                InicializaServer();
                //ya estoy corrigiendo mi excepción, 
                lObjRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lArrParams, ref OwnerData);
                // por reglas de COM retornar null para un parámetro siempre va contra la regla de que cualquier
                // parámetro modificado en un objeto retornado siempre va modificado en la otra capa
                // por lo tanto no se puede retornar nothing aquí, es necesario retornar una cadena vacía
                Params = "";
                return lObjRetorno;
            }
            catch (TimeoutException)
            {
                // el servidor se demora mucho en responder
                InicializaServer();
                //ya estoy corrigiendo mi excepción, 
                lObjRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lArrParams, ref OwnerData);
                // por reglas de COM retornar null para un parámetro siempre va contra la regla de que cualquier
                // parámetro modificado en un objeto retornado siempre va modificado en la otra capa
                // por lo tanto no se puede retornar nothing aquí, es necesario retornar una cadena vacía
                Params = "";
                return lObjRetorno;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// AS_DataRequest retries once only after a communication error.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lArrParams;
            // A DBNull Data becomes { "" }. Any other value is cast to object[], and that cast
            // runs before the try.
            if (!(Data is System.DBNull))
            {
                lArrParams = (object[])Data;
            }
            else
            {
                lArrParams = new object[1];
                lArrParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, lArrParams);
            }
            catch (FaultException ex)
            {
                // fallas dentro del servidor, ej, sql exceptions
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //se cayó la comunicación
                //creo un nuevo canal nuevamente
                InicializaServer();
                //ya estoy corrigiendo mi excepción, 

                return com.AS_DataRequest(ProviderName, lArrParams);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// AS_GetProviderNames, AS_GetParams and AS_RowRequest share the same pattern. A fault
        /// passes through as its message, a dropped connection gets one reconnect and retry, and a
        /// timeout reports the inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                // fallas dentro del servidor, ej, sql exceptions
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException)
            {
                //se cayó la comunicación
                //creo un nuevo canal nuevamente
                InicializaServer();
                //ya estoy corrigiendo mi excepción, 
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                // fallas dentro del servidor, ej, sql exceptions
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException)
            {
                //se cayó la comunicación
                //creo un nuevo canal nuevamente
                InicializaServer();
                //ya estoy corrigiendo mi excepción, 
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);

            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                // fallas dentro del servidor, ej, sql exceptions
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //se cayó la comunicación
                //creo un nuevo canal nuevamente
                InicializaServer();
                //ya estoy corrigiendo mi excepción, 
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                //en este caso no se puede reintentar
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #region IKBiPared members
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // Both values are kept so InicializaServer can rebuild the same channel later. Each
            // call aborts the channel it replaces, which ends that channel's server session.
            if (com != null) ((IClientChannel)com).Abort();
            this.com = new ServiceWrapper<ServiceReference.IKBiParedWCF>(pStServidor, pStPuerto).Channel;
        }

        /// <summary>
        /// This handler is not attached to the channel anywhere in this class.
        /// </summary>
        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion

        #region other region
        /// <summary>
        /// ProgramLogin's return code comes straight from the server. InicializaServer treats 1 as
        /// a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The login payload is stored before the cast and the call. InicializaServer
                // replays this exact object after a reconnect, so it holds the most recent attempt
                // even if that attempt failed.
                g_data_in = p_data_in;
                object[] DataIn = (object[])p_data_in;
                object[] lOutValues;

                int lIntRetorno = com.ProgramLogin(DataIn, out lOutValues, out p_txtError);
                p_data_out = lOutValues;

                return lIntRetorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication and timeout failures are reported through the return value, output
                // text and a 0 placeholder in p_data_out, not as a COM error. InicializaServer
                // depends on this when it replays the login.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lArrDataIN;
            // A DBNull input is sent as { "" }, because the service expects an object array. Any
            // other value must already be object[].
            if (pDataIN is System.DBNull)
            {
                lArrDataIN = new object[1];
                lArrDataIN[0] = "";
            }
            else
            {
                lArrDataIN = (object[])pDataIN;
            }

            try
            {
                object[] lOutValues;
                int lIntRetorno = com.Generic(lArrDataIN, out lOutValues);
                pDataOUT = lOutValues;
                return lIntRetorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array. Any other value fails the cast, and that failure
        /// is reported like any other exception.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] lArrPrograma = (object[])pArrPrograma;
                object[] lOutValues;
                com.BuscarPathProgramaArreglo(lArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lOutValues);
                pDataOUT = lOutValues;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// GenerarRMT, like AsignaEmpresa below, expects an object array and does not retry on
        /// connection loss.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] lArrDataIN = (object[])pDataIN;
                return com.GenerarRMT(lArrDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] lArrDataIN;
                lArrDataIN = (object[])pDataIN;
                com.AsignaEmpresa(lArrDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] lArrDataIN;
            object[] lOutValues;
            int lIntRetorno;
            try
            {
                lArrDataIN = (object[])pDataIN;
                lIntRetorno = com.EjecutarSQL(lArrDataIN, out lOutValues, out pStError);
                pDataOUT = lOutValues;
                return lIntRetorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // error de comunicación, creo que la mejor forma de resolverlo es crear un nuevo canal y reintentarlo
                // antes de devolver el error
                InicializaServer();
                lArrDataIN = (object[])pDataIN;
                lIntRetorno = com.EjecutarSQL(lArrDataIN, out lOutValues, out pStError);
                pDataOUT = lOutValues;
                return lIntRetorno;
            }
            catch (TimeoutException ex)
            {
                // el servidor pudo ejecutar la sentencia, así que se crea un nuevo canal pero no se reintenta
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // com stays null until Set_Appserver runs, so disposing before that does nothing.
            if (com != null)
            {
                // Close throws on a faulted channel, so a faulted channel is aborted instead. Any
                // other state gets an orderly close.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion
    }
}
