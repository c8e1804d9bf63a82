/*
 * Exposes a WCF service to COM callers. Each method unpacks COM variants into the object arrays
 * the service contract expects, forwards the call over the channel held in com, and turns WCF
 * errors into COMException. Set_Appserver builds the channel, and ProgramLogin records the login
 * input. Together they give InicializaServer what it needs to rebuild the channel and log in
 * again. Several methods do this on a communication failure and then retry once, while the others
 * only report the failure. Dispose closes or aborts whichever channel is held at that moment.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using KSlInselBD.ServiceReference;
using KactusDiscovery;


namespace KSlInselBD
{
    /// <summary>
    /// COM class registered under a fixed CLSID and ProgId. AutoDual exposes its public methods,
    /// including the Midas.IAppServer members, through both IDispatch and a vtable interface.
    /// </summary>
    [Guid("675D74FE-BF08-4292-AB53-418865FEB1A1")]
    [ProgId("KSlInselBD.KSlInsel")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KSlInsel: IKSlInsel, Midas.IAppServer, IDisposable
    {
         /// <summary>
         /// Channel proxy for the service. It is null until Set_Appserver runs and is replaced each
         /// time InicializaServer rebuilds the channel, so every forwarded call goes through the
         /// channel set last.
         /// </summary>
         IKSlInselWCF com;

        /// <summary>
        /// Last input given to ProgramLogin; InicializaServer sends it again when a reconnect logs
        /// in.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the login done by InicializaServer. It holds the int 0 when that login could
        /// not reach the server.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of that login; it becomes the message of the COMException InicializaServer
        /// throws.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Address and service name (next field) are kept so InicializaServer can build an
        /// equivalent channel later.
        /// </summary>
        private string g_address;
        private string g_serviceName;

        /// <summary>
        /// Inactivity message appended to the exception type name. Where no separator is added, a
        /// timeout reads "System.TimeoutException" directly followed by this text;
        /// BuscarFechaServidor and the methods after it put two spaces between the two.
        /// </summary>
        const string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves com unset, so Set_Appserver must be called before any forwarded method.
        /// </summary>
        public KSlInsel()
        {
        }
        /********************************Midas***********************************/
        private void InicializaServer()
        {
           // The channel is rebuilt first because the login that follows is sent over com and must
           // use the new channel.
           Set_Appserver(g_address, g_serviceName);
           // A return of 1 is a failed login, and so is a communication failure inside
           // ProgramLogin, which returns 0 with 0 as the output data instead of the server's.
           if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
               throw new COMException(g_Txterror);
        }
        /// <summary>
        /// Stores the address and service name for later reconnects, then takes the Channel of a
        /// new ServiceWrapper as com.
        /// </summary>
        public void Set_Appserver(string address,string serviceName)
        {
            g_address = address;
            g_serviceName = serviceName;

            ServiceWrapper<IKSlInselWCF> client = new ServiceWrapper<IKSlInselWCF>(address, serviceName);
            com = client.Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Sends a delta of changes to the named provider; ErrorCount and OwnerData are filled by
        /// the service.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            // FaultException is caught ahead of CommunicationException because in WCF it derives
            // from it; the server's fault text is passed on without a type-name prefix.
            try
            {
                object rs = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into DBNull.Value so the COM caller receives a DBNull
                // variant rather than a null reference.
                return rs == null ? DBNull.Value : rs;
            }
            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException)
            {
                // After a dropped connection the channel is rebuilt, the user is logged in again
                // and the call is retried once; a second failure is not caught and reaches the
                // caller as the raw exception.
                InicializaServer();
                object rs = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return rs == null ? DBNull.Value : rs;
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta before the reply timed out, so it is not
                // sent again on the new channel.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                // Any other error, such as a NullReferenceException when com was never set, is
                // wrapped with its type name glued directly to its message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before forwarding: a null CommandText becomes an empty
        /// string, and Params becomes the object[] the contract takes.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes "" and is then wrapped like any other scalar. For example, Params = 7
            // is sent as [7], Params = DBNull as [""], and an object[] is sent unchanged.
            if ((Params is DBNull))
                Params = "";

            object[] param;

            if (Params is object[])
                param = (object[])Params;
            else
            {
                param = new object[1];
                param[0] = Params;
            }

            try
            {
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // The caller's Params is reset to "" rather than given the array the service may
                // have changed through the ref param.
                Params =  "";
                return ret;
            }

            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException )
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here reconnects and repeats
                // the call once; a second failure is not caught.
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            object[] param;

            // Data that is not DBNull is cast to object[] outside the try, so a non-array value
            // reaches the caller as InvalidCastException rather than COMException. DBNull is sent
            // as [""].
            if (!(Data is DBNull))
                param = (object[])Data;
            else
            {
                param = new object[1];
                param[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, param);
            }

            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException)
            {
                // A dropped connection is answered by logging in again and asking once more; a
                // timeout is reported with the inactivity message without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Takes no arguments. Recovery works as in AS_DataRequest: reconnect and one retry on
        /// communication failure, and a plain COMException on timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }

            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by ref to the service and back, and again on the retry after a
        /// reconnect.
        /// </summary>
        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and OwnerData are passed through unchanged; recovery follows the same pattern as
        /// AS_GetParams.
        /// </summary>
        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards with no argument conversion and never reconnects: a communication failure
        /// becomes a COMException carrying only its message.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is recorded before the cast, so a later reconnect sends it again even
                // when this login fails. A non-array input fails the cast inside the try and comes
                // back as a COMException.
                g_data_in = p_data_in;
                Object[] datain = (Object[])p_data_in;
                Object[] dataout;

                int ret = com.ProgramLogin(datain, out dataout, out p_txtError);
                p_data_out = dataout;
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException e)
            {
                // Returning rather than throwing lets InicializaServer, which calls this while
                // recovering another call, raise its own COMException with this text.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0; 
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] param;
            // DBNull is sent as [""]. Any other value is cast to object[] before the try, so a
            // non-array reaches the caller as InvalidCastException. Communication failures and
            // timeouts are not retried, and both report the inactivity message.
            if (pDataIN is DBNull)
            {
                param = new object[1];
                param[0] = "";
            }
            else
                param = (Object[])pDataIN;

            try
            {
                Object[] dataout;
                int ret = com.Generic(param, out dataout);
                pDataOUT = dataout;
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException e)
            { throw new COMException(e.GetType().FullName + Message); }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. No failure here triggers a reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Sends the program code to the service; errors are reported the same way as in
                // BuscarFechaServidor.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array becomes a COMException. pDataOUT is
                // only set once the service call returns.
                Object[] param = (Object[])pArrPrograma;
                Object[] dataout;

                com.BuscarPathProgramaArreglo(param, pStParams, pStTipUsua, pStCodUsua, out dataout);
                pDataOUT = dataout;
            }
            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] param = (Object[])pDataIN;

                // The service's int result is returned unchanged; no failure leads to a reconnect.
                return com.GenerarRMT(param);
            }
            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Like GenerarRMT, the input must be an object[]; there is no result to return.
                Object[] param = (Object[])pDataIN;

                com.AsignaEmpresa(param);
            }
            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException e)
            { throw new COMException(e.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex)
            { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] param = (Object[])pDataIN;
                Object[] dataout;

                int ret = com.EjecutarSQL(param, out dataout, out pStError);
                pDataOUT = dataout;
                return ret;
             }
            catch (System.ServiceModel.FaultException e)
            { throw new COMException(e.Message); }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // param from the try block is out of scope in this catch, so pDataIN is cast
                // again. If the new login fails, InicializaServer throws before the SQL is sent.
                Object[] param = (Object[])pDataIN;
                Object[] dataout;

                int ret = com.EjecutarSQL(param, out dataout, out pStError);
                pDataOUT = dataout;
                return ret;
            }
            catch (TimeoutException ex)
            {
                // The server may have run the SQL before the reply timed out, so it is not run again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName+ "  " + e.Message);
            }
        }

        public void Dispose()
        {
            // Close on a faulted WCF channel throws, so a faulted one is aborted instead. The
            // casts require com to be a WCF client channel.
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                   ((System.ServiceModel.IClientChannel)com).Abort();
                else
                   ((System.ServiceModel.IClientChannel)com).Close();
            }
        }
     }
    
}
