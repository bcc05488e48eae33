/*
 * Exposes a COM-visible client that lets a desktop application call a remote WCF service. Each
 * method converts COM variants (DBNull, single values, object arrays) into the arrays the service
 * contract expects, forwards the call over the shared channel field, and turns WCF failures into a
 * COMException with a readable message. Host, port and the last login input are kept in fields so
 * InicializaServer can rebuild the channel and log in again, which several methods do once after a
 * CommunicationException. Most of the remaining methods report communication failures and timeouts
 * as an expired session. Dispose closes or aborts the channel depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace ProgramAccess
{
    /// <summary>
    /// COM entry point for the desktop application. Each call forwards to the service channel in
    /// the field channel, which stays null until Set_Appserver runs, so Set_Appserver must come first. The
    /// contract requires a session, so a reconnect means a new channel plus a new login, not just a
    /// resend.
    /// </summary>
    [ComVisible(true)]
    [Guid("1B55F4CE-FF55-4FC7-918E-E87DB53D71DE")]
    [ProgId("KPnPrccpBD.KPnPrccp")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public  class ProgramClient : IProgramClient,Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception's type name when a communication failure or timeout is
        /// reported to the user as an expired session; the IAppServer methods join the two with no
        /// separator, the IProgramClient methods with two spaces.
        /// </summary>
        static String SessionExpiredMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Leaves channel null; COM creates the object through this parameterless constructor.
        /// </summary>
        public ProgramClient()
        { }
      
        /// <summary>
        /// Shared by every service call and replaced by Set_Appserver, including the rebuild inside
        /// InicializaServer.
        /// </summary>
        ProgramAccess.ServiceReference.IProgramService channel= null;
        /// <summary>
        /// The last input given to ProgramLogin, replayed by InicializaServer so a reconnect logs
        /// in with the same data.
        /// </summary>
        private object g_data_in = null;
        /// <summary>
        /// Receives the output of the replayed login; nothing reads it afterward.
        /// </summary>
        private object g_data_out = null;
        /// <summary>
        /// Error text of the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror = null;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused when InicializaServer rebuilds
        /// the channel.
        /// </summary>
        private string g_host = null;
        private string g_port = null;

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then logs in again with g_data_in,
        /// because a new channel has no session. A login result of 1 stops the caller's retry with
        /// the server's error text. Any other result lets the retry go ahead, including the 0 that
        /// ProgramLogin returns when the login itself cannot reach the server. If ProgramLogin has
        /// never run, g_data_in is null and is sent to the service as a null array.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host,g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #region IAppServer Members
        /// <summary>
        /// A null service result goes back as DBNull, so the COM caller receives a variant it can
        /// test instead of an empty reference. Communication failures get exactly one retry after
        /// reconnecting; if the retry fails as well, that exception is not wrapped in a
        /// COMException. A timeout is not retried, since the server may already have applied the
        /// delta; it is reported as an expired session.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resultado = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var resultado = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return resultado == null ? DBNull.Value : resultado;
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM inputs before calling: a null command text becomes an empty string,
        /// and Params is always sent as an array. Unlike the other IAppServer methods, a timeout is
        /// also retried after reconnecting rather than reported as an expired session.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }
            // DBNull Params becomes an empty string, so it ends up wrapped as a one-element array
            // holding "".
            if (Params is DBNull) { Params = ""; }
            object[] arrParams;
            // An array goes through unchanged and any other value is wrapped. For example, Params
            // = 5 is sent as {5} and Params = {1, 2} as {1, 2}.
            if (Params is object[] && !(Params is DBNull))
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }
            
            try
            {
                var resultado = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // After a successful call Params goes back to the COM caller as an empty string;
                // the array the service returns through ref arrParams is not copied into it.
                Params = "";
                return resultado;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and resends once. Exceptions from the retried call are not caught by
                // the sibling handlers, so they reach the COM caller as they are.
                InicializaServer();
                var resultado = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                // A timeout also triggers a reconnect and a single resend here.
                InicializaServer();
                var resultado = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// DBNull data is sent as a one-element array holding an empty string. Anything else is
        /// cast to an object array before the try block, so a non-array value fails with an
        /// InvalidCastException that is not turned into a COMException, and a null reference is
        /// sent as null.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            if (!(Data is DBNull))
            {
                arrData = (object[])Data;
            }
            else
            {
                arrData = new object[1];
                arrData[0] = "";
            }
            
            try
            {
                return channel.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and resends once; a failure of the retried call is not wrapped.
                InicializaServer();
                return channel.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Follows the same reconnect-once pattern as the other IAppServer reads; there are no
        /// arguments to convert.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return channel.AS_GetProviderNames();
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_GetProviderNames();
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference both on the first call and on the retry after
        /// reconnecting.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Row is passed through as it is, with no DBNull or array conversion, unlike
        /// AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Has no reconnect path. A communication failure becomes a COMException carrying only the
        /// WCF message, without the type name or the expired-session text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }
        #endregion

    

        #region IProgramClient Members
        /// <summary>
        /// The host (valueA) and port (valueB) are kept so that InicializaServer can rebuild the
        /// channel later. The previous channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // Abort is used rather than Close because the old channel may already be faulted, and
            // Close on a faulted channel throws.
            if (channel != null) { ((IClientChannel)channel).Abort(); }
            // The wrapper's Channel becomes the shared channel; Dispose and this method both rely
            // on it also being an IClientChannel.
            channel = new ServiceWrapper<ProgramAccess.ServiceReference.IProgramService>(valueA,valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stores the input first, so InicializaServer replays it even if this call fails. The
        /// input must be an object array; a DBNull or scalar input fails the cast and becomes a
        /// COMException. When the server cannot be reached or the call times out, the method does
        /// not throw. It returns 0, sets the error text to the exception message and sets the
        /// output to the boxed integer 0.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] arrColVal = (object[])p_data_in;
                object[] arrDataOUT;
                int resultado = channel.ProgramLogin(arrColVal, out arrDataOUT, out p_txtError);
                p_data_out = arrDataOUT;
                return resultado;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                p_data_out = 0;
                p_txtError = err.Message;

                return 0;
            }
            catch (TimeoutException err)
            {
                p_data_out = 0;
                p_txtError = err.Message;

                return 0;
            }
            catch (Exception err)
            {
                throw new COMException(err.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes {""}. Other input is cast to an object array before the try, so a
        /// non-array value escapes as an InvalidCastException. There is no reconnect: communication
        /// failures and timeouts both report an expired session.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrDataIN;
            if (pDataIN is DBNull)
            {
                arrDataIN = new object[1];
                arrDataIN[0] = "";
            }
            else
            {
                arrDataIN = (object[])pDataIN;
            }

            try
            {
                object[] arrDataOUT;
                int resultado = channel.Generic(arrDataIN, out arrDataOUT);
                pDataOUT = arrDataOUT;
                return resultado;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + SessionExpiredMessage);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. Every failure, including communication errors,
        /// becomes a COMException, and nothing is retried.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {

                return channel.BuscarFechaServidor();
            }
            catch (FaultException err)
            {

                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {

                throw new COMException(err.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (TimeoutException err)
            {

                throw new COMException(err.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception err)
            {

                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /// <summary>
        /// Sends only the program code. Errors are reported as in BuscarFechaServidor, with two
        /// spaces between the type name and the message.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                   channel.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException err)
            {

                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {

                throw new COMException(err.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (TimeoutException err)
            {

                throw new COMException(err.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception err)
            {

                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /// <summary>
        /// The cast to an object array is inside the try, so a non-array argument is reported as a
        /// COMException whose text starts with System.InvalidCastException. The output array is
        /// assigned only when the call succeeds; on any failure the method throws instead.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrArrPrograma = (object[])pArrPrograma;
                object[] arrDataOUT;
                channel.BuscarPathProgramaArreglo(arrArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrDataOUT);
                pDataOUT = arrDataOUT;
            }
            catch (FaultException err)
            {

                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {

                throw new COMException(err.GetType().FullName + "  " +  SessionExpiredMessage);
            }
            catch (TimeoutException err)
            {

                throw new COMException(err.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception err)
            {

                throw new COMException(err.GetType().FullName + "  " +  err.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. Input handling and error reporting match
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                return channel.GenerarRMT(arrDataIN);
            }
            catch (FaultException err)
            {
               
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {

                throw new COMException(err.GetType().FullName + "  " +  SessionExpiredMessage);
            }
            catch (TimeoutException err)
            {

                throw new COMException(err.GetType().FullName + "  " +  SessionExpiredMessage);
            }
            catch (Exception err)
            {
               
                throw new COMException(err.GetType().FullName + "  " +  err.Message);
            }
        }

        /// <summary>
        /// Has no result to return. The argument is cast inside the try, so a wrong type is
        /// reported as a COMException, and no failure is retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                channel.AsignaEmpresa(arrDataIN);
               
            }
            catch (FaultException err)
            {
                
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                
                throw new COMException(err.GetType().FullName + "  " +  SessionExpiredMessage);
            }
            catch (TimeoutException err)
            {

                throw new COMException(err.GetType().FullName + "  " +  SessionExpiredMessage);
            }
            catch (Exception err)
            {
          
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /// <summary>
        /// Communication failures trigger one reconnect and a replay of the SQL call. A timeout is
        /// not replayed, since the statement may already have run; it is reported as an expired
        /// session.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The cast sits inside the try, so the reconnect branch below repeats it;
                // variables declared in a try block are out of scope in its catch blocks.
                object[] arrDataIN = (object[])pDataIN;
                object[] arrDataOUT;
                int resultado = channel.EjecutarSQL(arrDataIN, out arrDataOUT, out pStError);
                pDataOUT = arrDataOUT;
                return resultado;
            }
            catch (FaultException err)
            {
          
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                // If the relogin returns 1, the COMException from InicializaServer is thrown
                // instead of replaying the statement. A failure of the replayed call is not
                // wrapped.
                InicializaServer();
                object[] arrDataIN = (object[])pDataIN;
                object[] arrDataOUT;
                int resultado = channel.EjecutarSQL(arrDataIN, out arrDataOUT, out pStError);
                pDataOUT = arrDataOUT;
                return resultado;
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception err)
            {
           
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Disposing before Set_Appserver does nothing. A faulted channel is aborted because Close
        /// would throw on it; otherwise Close lets the session end normally.
        /// </summary>
        public void Dispose()
        {
            if (channel != null)
            {
                if (((IClientChannel)channel).State == CommunicationState.Faulted) { ((IClientChannel)channel).Abort(); }
                else { ((IClientChannel)channel).Close(); }
            }
        }
        #endregion
    }

    /// <summary>
    /// COM interface for the application-specific operations. Its members match, one to one, the
    /// public methods in the IProgramClient region of ProgramClient.
    /// </summary>
    [ComVisible(true)]
    [Guid("FCED1A3E-9B5E-4465-BDB5-250A2A58104B")]
    public interface IProgramClient
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
