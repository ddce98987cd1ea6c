/*
 * Exposes a sessionful WCF service to COM clients, through both the Midas.IAppServer provider
 * methods and the application calls in IAppServerBridge. Set_Appserver builds the channel that
 * every call goes through, and ProgramLogin records its input payload for later reuse. When
 * certain calls fail with a communication or timeout error, InicializaServer rebuilds the channel
 * from the stored host and port, replays that login, and retries the call once. Other failures
 * reach the COM caller as COMException, and timeouts are often reported with a fixed message
 * telling the user to log in again.
 */
using System;
using ClientBridge.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace ClientBridge
{
    /// <summary>
    /// AutoDual exposes the class's public methods to COM callers through a class interface, for
    /// both early and late binding, in addition to the interfaces it implements.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("5840E2D7-FDD5-4A69-8D08-D308E8BA3DE3")]
    [System.Runtime.InteropServices.ProgId("KNmPlpslBD.KNmPlpsl")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class AppServerBridge : IAppServerBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The channel is null until Set_Appserver runs, so any earlier call fails with a
        /// NullReferenceException, which the general catch turns into a COMException.
        /// </summary>
        private IAppServerService channel;
        /// <summary>
        /// Holds the last payload passed to ProgramLogin, so InicializaServer can replay the same
        /// login on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; nothing else in this class reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login, and InicializaServer uses it as the
        /// COMException message when that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// g_host and g_port keep the Set_Appserver arguments so a reconnect can build an
        /// identical channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// User-facing text appended to an exception's type name when a timeout, or in several
        /// methods a communication error, is reported instead of retried.
        /// </summary>
        private string TimeoutMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Metodos que deben implementar las aplicaciones DataSnap
        /// <summary>
        /// On a communication error or a timeout, reconnects and retries once. Any exception thrown
        /// inside a catch block, including from that retry, leaves the method unhandled by the
        /// sibling catch clauses.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value so the COM caller receives a null
                // variant rather than an empty one.
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (System.ServiceModel.FaultException ef)
            {
                // FaultException derives from CommunicationException, so it must be caught first;
                // otherwise a fault reported by the server would trigger a reconnect and a retry.
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel and logs in again with the stored payload before repeating
                // the same call with the same arguments.
                InicializaServer();
                result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (Exception ex)
            {
                // The type name and the message are joined with no separator, so an invalid cast,
                // for example, reads "System.InvalidCastExceptionUnable to cast…".
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service expects a string, so a null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // A DBNull Params becomes an empty string, which the next step wraps as a one-element
            // array [""].
            if (Params is System.DBNull)
                Params = "";
            object[] p;
            // The contract takes object[]. An array passes through as it is, and any other value,
            // such as a single scalar or the "" set above, is wrapped in a one-element array.
            if ((Params is object[]) && !(Params is System.DBNull))
                p = (object[])(Params);
            else
            {
                p = new object[1];
                p[0] = Params;
            }
            try
            {
                object res;
                res = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // The caller always gets Params back as an empty string. Values the service
                // returns through p are not copied back to it.
                Params = "";
                return res;
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                object res;
                InicializaServer();
                res = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return res;
            }
            catch (System.TimeoutException)
            {
                object res;
                InicializaServer();
                res = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p;
            // Data must be DBNull or an object[]. The cast runs outside the try, so any other type
            // raises InvalidCastException directly, without COMException wrapping.
            if (!(Data is System.DBNull))
                p = (object[])Data;
            else
            {
                p = new object[1];
                p[0] = "";
            }
            try
            {
                return channel.AS_DataRequest(ProviderName, p);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return channel.AS_DataRequest(ProviderName, p);
            }
            catch (System.TimeoutException tm)
            {
                // Unlike ApplyUpdates and GetRecords, a timeout here is not retried. It is
                // reported as the type name followed by TimeoutMessage.
                throw new System.Runtime.InteropServices.COMException(tm.GetType().FullName + TimeoutMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return channel.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return channel.AS_GetProviderNames();
            }
            catch (System.TimeoutException tm)
            {
                throw new System.Runtime.InteropServices.COMException(tm.GetType().FullName + TimeoutMessage);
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
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException tm)
            {
                throw new System.Runtime.InteropServices.COMException(tm.GetType().FullName + TimeoutMessage);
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

                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException tm)
            {
                throw new System.Runtime.InteropServices.COMException(tm.GetType().FullName + TimeoutMessage);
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
                // This method never reconnects. A communication error is passed to the caller as a
                // COMException with the original message.
                channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.Message);
            }
            catch (System.TimeoutException tm)
            {
                throw new System.Runtime.InteropServices.COMException(tm.GetType().FullName + TimeoutMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion
        
        #region Metodos Propios de la Aplicacion
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The payload is stored before the cast, so even a payload that fails the cast
                // becomes the one InicializaServer replays.
                g_data_in = p_data_in;
                object[] DataIN = (object[])(p_data_in);
                object[] DataOUT;
                // A return value of 1 is treated as a failed login by InicializaServer, which then
                // throws with p_txtError.
                int res = channel.ProgramLogin(DataIN, out DataOUT, out p_txtError);
                p_data_out = DataOUT;
                return res;
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                // Transport failures are reported as return value 0 with the error text, not as
                // exceptions. During a reconnect, InicializaServer therefore sees 0, does not
                // throw, and the retried call goes ahead on the new channel.
                p_data_out = 0;
                p_txtError = ex1.Message;
                return 0;
            }
            catch (System.TimeoutException tm)
            {
                p_data_out = 0;
                p_txtError = tm.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p;
            // A DBNull input is sent as the one-element array [""]. Anything else must already be
            // an object[], or the cast outside the try throws InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                p = new object[1];
                p[0] = "";
            }
            else
                p = (object[])pDataIN;
            try
            {
                object[] DataOUT;
                int res = channel.Generic(p, out DataOUT);
                pDataOUT = DataOUT;
                return res;
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                // A communication error is reported with the timeout text here, the same as a real
                // timeout, and no reconnect is attempted.
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + TimeoutMessage);
            }
            catch (System.TimeoutException tm)
            {
                throw new System.Runtime.InteropServices.COMException(tm.GetType().FullName + TimeoutMessage);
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
                return channel.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                // Messages from this method onward put two spaces between the exception type name
                // and the text.
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + TimeoutMessage);
            }
            catch (System.TimeoutException tm)
            {
                throw new System.Runtime.InteropServices.COMException(tm.GetType().FullName + "  " + TimeoutMessage);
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
                channel.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + TimeoutMessage);
            }
            catch (System.TimeoutException tm)
            {
                throw new System.Runtime.InteropServices.COMException(tm.GetType().FullName + "  " + TimeoutMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] DataIN = (object[])(pArrPrograma);
                object[] DataOUT;
                channel.BuscarPathProgramaArreglo(DataIN, pStParams, pStTipUsua, pStCodUsua, out DataOUT);
                pDataOUT = DataOUT;
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + TimeoutMessage);
            }
            catch (System.TimeoutException tm)
            {
                throw new System.Runtime.InteropServices.COMException(tm.GetType().FullName + "  " + TimeoutMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] DataIN = (object[])(pDataIN);
                return channel.GenerarRMT(DataIN);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + TimeoutMessage);
            }
            catch (System.TimeoutException tm)
            {
                throw new System.Runtime.InteropServices.COMException(tm.GetType().FullName + "  " + TimeoutMessage);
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
                object[] DataIN = (object[])(pDataIN);
                channel.AsignaEmpresa(DataIN);
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new System.Runtime.InteropServices.COMException(ex1.GetType().FullName + "  " + TimeoutMessage);
            }
            catch (System.TimeoutException tm)
            {
                throw new System.Runtime.InteropServices.COMException(tm.GetType().FullName + "  " + TimeoutMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The cast sits inside the try, so a non-array payload reaches the general catch
                // and becomes a COMException.
                object[] DataIN = (object[])(pDataIN);
                object[] DataOUT;
                int res = channel.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return res;
            }
            catch (System.ServiceModel.FaultException ef)
            {
                throw new System.Runtime.InteropServices.COMException(ef.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the cast and the call. The same payload goes to the
                // service again, so the retry runs the statement a second time unless the first
                // attempt never reached the server.
                InicializaServer();
                object[] DataIN = (object[])pDataIN;
                object[] DataOUT;
                int res = channel.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return res;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] DataIN = (object[])pDataIN;
                object[] DataOUT;
                int res = channel.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return res;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Reconnect sequence used by the retrying methods. It needs Set_Appserver and ProgramLogin
        /// to have been called earlier, because it reuses their stored arguments.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Replays the stored login. Because ProgramLogin swallows transport errors and returns
            // 0, only a login refused with 1 stops the reconnect, by throwing a COMException with
            // the server's error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            // The arguments are stored before the channel is replaced, so a later InicializaServer
            // reconnects to the same endpoint.
            g_host = host;
            g_port = port;
            // The previous channel is aborted, not closed, so its connection and server session are
            // released at once even when a reconnect finds it broken.
            if (channel != null)
                ((IClientChannel)channel).Abort();
            // Every call after this line uses the new channel, so any session state on the
            // previous connection, including the login, is gone until ProgramLogin runs again.
            channel = new ServiceWrapper<IAppServerService>(host, port).Channel;
        }
        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Releases the channel when it exists. Close is not attempted on a faulted channel,
        /// because closing a faulted WCF channel throws.
        /// </summary>
        public void Dispose()
        {
           if (channel != null)
            {
                if (((IClientChannel)channel).State == CommunicationState.Faulted)
                    ((IClientChannel)channel).Abort();
                else
                    ((IClientChannel)channel).Close();
            }         
        }

    }
}
