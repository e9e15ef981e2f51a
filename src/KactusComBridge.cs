/*
 * Exposes a session-based WCF service to COM clients. Each IAppServer and IComBridge call turns
 * COM values such as DBNull or loose scalars into the object arrays the service contract expects,
 * forwards them over one shared channel, and reports failures as COMException. Set_Appserver and
 * then ProgramLogin must run before any other call, because they record the host, port and login
 * input that InicializaServer replays to rebuild the session. After a dropped connection, some
 * methods reconnect and retry once, some reconnect and only report, and others only report. Server
 * faults always reach the client with just their message.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;
using KactusBridge.ServiceReference;
using System.ServiceModel;


namespace KactusBridge
{
    /// <summary>
    /// AutoDual exposes the class members through a dual interface for both early- and late-bound
    /// COM callers, and the ProgId lets a client create the object by name.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual ), Guid("757F590E-D757-4579-836F-AF0B28BE6BE6"), ProgId("KNmCtrchBD.KNmCtrch")]
    public class KactusComBridge : IComBridge, IAppServer, IDisposable
    {

        /// <summary>
        /// Appended to the exception type name in the COM error raised when a call is lost to a
        /// dropped connection or a timeout.
        /// </summary>
        private string Message="El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Service channel created by Set_Appserver. InicializaServer and Dispose also cast it to
        /// IClientChannel, so the object must implement both interfaces.
        /// </summary>
        private IBridgeService com;

        /// <summary>
        /// Last login input and the outputs of its latest replay, kept so InicializaServer can log
        /// in again without the client.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, used by InicializaServer to build an
        /// equal channel.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// COM activation needs a public parameterless constructor. No channel exists yet, so
        /// Set_Appserver must be called before anything else.
        /// </summary>
        public KactusComBridge() { }

        /// <summary>
        /// Reconnect step. It rebuilds the channel from the last values given to Set_Appserver and
        /// replays the last login input. So it relies on Set_Appserver and ProgramLogin having both
        /// run earlier on this instance. Only a login result of 1 becomes a COM error with the
        /// server's text; any other value counts as success.
        /// The old channel is aborted first.
        /// </summary>
        void InicializaServer()
        {
            ((IClientChannel)com).Abort();
            Set_Appserver(g_host, g_port);

            // On its own connection loss or timeout ProgramLogin returns 0, so a reconnect that
            // cannot reach the server passes here without error and the caller's retry meets the
            // failure instead.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {

                object oRes;
                oRes = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, so the COM client receives a Null variant
                // rather than an empty one.
                if (oRes == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return oRes;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of that one. Server faults pass on with their message only and never
                // rebuild the session.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                // The session is rebuilt but the delta is not sent again: the server may already
                // have applied it. The caller is told and decides.
                InicializaServer();
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other exception is reported as its full type name followed directly by its
                // message, with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // The contract takes object[], so DBNull becomes "" and any non-array value is wrapped
            // in a one-element array. For example, Params = 5 gives v = {5}, and DBNull gives v =
            // {""}.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] v;
            if (Params is object[])
                v = (object[])Params;
            else
            {
                v = new object[1];
                v[0] = Params;
            }

            try
            {
                object oRes;

                oRes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v, ref OwnerData);

                // On success the caller's Params is reset to "", so nothing the service writes
                // back into v reaches COM.
                Params = "";
                return oRes;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the session and retries once with the same v. An exception thrown by
                // the retry is not caught by the sibling handlers, so it leaves as its own .NET
                // type rather than a COMException.
                InicializaServer();

                object oRes;

                oRes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v, ref OwnerData);

                Params = "";
                return oRes;
            }
            catch (TimeoutException)
            {
                // A timeout takes the same rebuild-and-retry-once path.
                InicializaServer();

                object oRes;

                oRes = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v, ref OwnerData);

                Params = "";
                return oRes;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
           
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] v;
            // Any non-DBNull Data is cast to object[] outside the try block, so a scalar raises an
            // InvalidCastException that is not wrapped. DBNull becomes {""}.
            if (Data is System.DBNull == false)
                v = (object[])Data;
            else
            {
                v = new object[1];
                v[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, v);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a dropped connection reconnects and retries here. A timeout is reported
                // without rebuilding the session.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, v);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after a rebuild. A second failure escapes unwrapped.
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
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
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after a rebuild, passing OwnerData again by reference.
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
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
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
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
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                // Unlike the other AS_ calls, a dropped connection is reported with its own
                // message and the session is not rebuilt.
                throw new COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region IComBridge

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            
            // Every call puts a new channel in com. InicializaServer aborts the previous one
            // before calling this.
            com = new ServiceWrapper<KactusBridge.ServiceReference.IBridgeService>(host, port).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so even a login that fails becomes what
                // InicializaServer replays.
                g_data_in = p_data_in;

                object[] oSal;
                // A p_data_in that is not an object[] throws InvalidCastException, which the last
                // handler turns into a COMException carrying only its message.
                int nRet = com.ProgramLogin((object[])p_data_in, out oSal, out p_txtError);
                p_data_out = oSal;
                
                return nRet;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                // A dropped connection or timeout is not thrown. The result is 0, the error text
                // is the exception message, and the output is a boxed 0 rather than an array.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }

        }

        public int Generic(object  pDataIN, out object pDataOUT)
        {
            object[] v;
            // DBNull becomes {""}. Any other value is cast outside the try block, so a non-array
            // input raises an unwrapped InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                v = new object[1];
                v[0] = "";
            }
            else
            {
                v = (object[])pDataIN;
            }

            try
            {
                object[] oSal;
                int nRet = com.Generic(v, out oSal);
                pDataOUT = oSal;
                return nRet;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                // Generic does not rebuild the session after losing the connection. The client
                // gets the type name followed directly by the inactivity text.
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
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
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                // From here on, the COM error text separates the type name from the message with
                // two spaces.
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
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
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {

                object[] oRes;
                // The cast sits inside the try block, so a non-array pArrPrograma reaches the
                // client as a COMException naming InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out oRes);
                pDataOUT = oRes;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A non-array pDataIN fails the cast and is reported through the last handler,
                // like in AsignaEmpresa and EjecutarSQL.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {

                object[] oSal;
                int nRet = com.EjecutarSQL((object[])pDataIN, out oSal, out pStError);
                pDataOUT = oSal;
                return nRet;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                // After a fresh login the input is not sent again: a statement that reached the
                // server before the connection dropped would run a second time.
                InicializaServer();
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                // A timeout takes the same path: the session is rebuilt, the statement is not
                // resent, and the client decides whether to run it again.
                InicializaServer();
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // Closing a faulted WCF channel throws, so a faulted channel is aborted instead.
                // Any other state gets an orderly Close.
                if (channel.State == System.ServiceModel.CommunicationState.Faulted) { channel.Abort(); return; }
                channel.Close();
            }

        }

        #endregion

    }
}
