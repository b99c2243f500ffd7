/*
 * Exposes a COM-creatable object that passes every data-access and application call to a WCF
 * service channel, turning COM variants into the object arrays the service contract takes and
 * back. Set_Appserver must run first: it builds the channel and saves the server and service
 * arguments. ProgramLogin saves its input so InicializaServer can rebuild the channel and repeat
 * that login. Service faults become COMException. Several methods reconnect through
 * InicializaServer after a communication error or timeout and then retry once. Dispose closes or
 * aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmIstopBD.ServiceReference;


namespace KNmIstopBD
{
    /// <summary>
    /// ComVisible, ProgId and Guid let COM clients create the class by that ProgId. AutoDual
    /// generates a class interface that exposes the public members to both early-bound and
    /// late-bound callers.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KNmIstopBD.KNmIstop")]
    [Guid("89BEF738-05E2-4C48-A032-C778488DD03F")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmIstop : IKNmIstop, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Service channel created by Set_Appserver and replaced on each reconnect. Set_Appserver
        /// must run before any forwarding method; otherwise the null reference inside the try is
        /// reported as a COMException by the general catch.
        /// </summary>
        private IKNmIstopWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, kept so InicializaServer can repeat the same login
        /// after it rebuilds the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the repeated login in InicializaServer.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the repeated login; InicializaServer throws it when that login returns
        /// 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Saved by Set_Appserver together with g_service so InicializaServer can rebuild the same
        /// endpoint.
        /// </summary>
        private string g_server;
        private string g_service;
        /// <summary>
        /// Added after the exception type name when a timeout or communication error is reported
        /// without a retry. It says the idle time was exceeded and asks the user to sign in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Forwards the update delta. On a communication error or timeout it reconnects, logs in
        /// again and repeats the call once. The repeat runs inside the catch block, so an error
        /// from it reaches the caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a Null
                // variant instead of Empty.
                return result is null ? DBNull.Value : result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException. This catch must stay above
                // the next one, or service faults would trigger a reconnect instead of being
                // reported.
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result is null ? DBNull.Value : result;
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result is null ? DBNull.Value : result;
            }
            catch (Exception e)
            {
                // Other exceptions are reported with their full type name placed directly before
                // the message, with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Adapts COM arguments to the service contract: a null CommandText becomes an empty
        /// string, and Params always travels as an object array. Timeouts and communication errors
        /// reconnect and retry once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes an empty string, which the next step wraps, giving { "" }.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] vParams;
            // An array is passed as it is. Any other value, null included, becomes the array's
            // single element; for example, Params = 5 becomes { 5 }.
            if (Params != null && !(Params is DBNull) && Params is Object[])
            {
                vParams = (object[])Params;
            }
            else
            {
                vParams = new object[1];
                vParams[0] = Params;
            }
            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                // Params is reset to an empty string after the call, so whatever the service
                // returns in vParams is not handed back to the caller.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException e)
            {
                //HUBO ERROR PERO intenta reconstruir
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Only a DBNull Data is replaced, by { "" }. Any other value is cast to object[] before
        /// the try block, so a non-array raises InvalidCastException directly. Communication errors
        /// reconnect and retry once; timeouts are reported with Message and no retry.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vParams;
            if (!(Data is DBNull))
            {
                vParams = (object[])Data;
            }
            else
            {
                vParams = new object[1];
                vParams[0] = "";
            }
            try
            {
                var result = com.AS_DataRequest(ProviderName, vParams);
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                var result = com.AS_DataRequest(ProviderName, vParams);
                return result;
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Communication errors reconnect and retry once. Timeouts are reported with the fixed
        /// Message text and no retry.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                var result = com.AS_GetProviderNames();
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                var result = com.AS_GetProviderNames();
                return result;
            }
            catch (System.TimeoutException e)
            {

                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once only after a communication error. A timeout is reported
        /// through Message without a retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                var result = com.AS_GetParams(ProviderName, ref OwnerData);
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                var result = com.AS_GetParams(ProviderName, ref OwnerData);
                return result;
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Error handling matches AS_GetParams: a retry follows a communication error but not a
        /// timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                var result = com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                var result = com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                return result;
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never retries. Communication errors keep the channel's own message; timeouts carry the
        /// type name and Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
                return;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Logs in through the service. Communication errors and timeouts do not throw: they return
        /// 0, set p_data_out to 0 and put the exception text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so even a failed login leaves this input
                // available to InicializaServer.
                g_data_in = p_data_in;
                // p_data_in must be an object array or null. Any other value fails this cast and
                // is reported by the general catch.
                object[] vParams = (object[])p_data_in;
                Object[] vData;
                var result = com.ProgramLogin(vParams, out vData, out p_txtError);
                p_data_out = vData;
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // When InicializaServer is the caller, this 0 is not treated as failure, because
                // only a result of 1 makes it throw. The retried call then runs on the new
                // channel.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input becomes { "" }; other values are cast before the try block. There is no
        /// retry: communication errors and timeouts are reported with the type name and Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vParams;
            if (pDataIN is DBNull)
            {
                vParams = new object[1];
                vParams[0] = "";
            }
            else
            {
                vParams = (object[])pDataIN;
            }
            try 
            { 
                object[] vData;
                int result = com.Generic(vParams, out vData);
                pDataOUT = vData;
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's date value. Every failure, communication errors and timeouts
        /// included, becomes a COMException with two spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                var result = com.BuscarFechaServidor();
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same error handling as BuscarFechaServidor, with no return value and no reconnect.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
                return;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The cast of pArrPrograma is inside the try, so a non-array is reported as a COMException
        /// that names InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] vDataIn = (object[])pArrPrograma;
                object[] vDataOut;
                com.BuscarPathProgramaArreglo(vDataIn, pStParams, pStTipUsua, pStCodUsua, out vDataOut);
                pDataOUT = vDataOut;
                return;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer result unchanged. No error triggers a reconnect.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] vData = (object[])pDataIN;
                var result = com.GenerarRMT(vData);
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same pattern as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] vData = (object[])pDataIN;
                com.AsignaEmpresa(vData);
                return;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// On a communication error or timeout it reconnects, casts the input again and repeats the
        /// call once. The repeat runs outside the try, so its own failure is not converted to
        /// COMException.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] vDataIN = (object[])pDataIN;
                var result= com.EjecutarSQL(vDataIN, out object[] vDataOUT, out pStError);
                pDataOUT = vDataOUT;
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                InicializaServer();
                object[] vDataIN = (object[])pDataIN;
                var result = com.EjecutarSQL(vDataIN, out object[] vDataOUT, out pStError);
                pDataOUT = vDataOUT;
                return result;
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                object[] vDataIN = (object[])pDataIN;
                var result = com.EjecutarSQL(vDataIN, out object[] vDataOUT, out pStError);
                pDataOUT = vDataOUT;
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Rebuilds the channel from the saved server and service, then repeats the last login with
        /// g_data_in. It throws g_Txterror only when that login returns 1. Set_Appserver and
        /// ProgramLogin must have run earlier for the saved values to be set.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_service);
            if (1 == ProgramLogin(g_data_in, out g_data_out, out g_Txterror))
                throw new COMException(g_Txterror);
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Releases the current channel if one was created. The cast requires com to implement
        /// IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                var proxy = (System.ServiceModel.IClientChannel)com;
                // Calling Close on a faulted WCF channel throws, so a faulted channel is aborted
                // instead.
                if (proxy.State == System.ServiceModel.CommunicationState.Faulted)//Sumamente importante esto :)
                    proxy.Abort();
                else
                    proxy.Close();
            }
        }
        /// <summary>
        /// Saves the endpoint arguments for later reconnects and replaces com with the Channel of a
        /// new ServiceWrapper. Calling it again swaps the channel that every forwarding method
        /// uses.
        /// </summary>
        public void Set_Appserver(string server, string service)
        {
            g_server = server;
            g_service = service;
            com = new ServiceWrapper<IKNmIstopWCF>(server, service).Channel;
        }
    }
}
