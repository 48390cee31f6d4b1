/*
 * Exposes a WCF service to COM clients as a registered class that implements IKEd3coem and the
 * Midas IAppServer interface, passing each call on to the channel held in com. Set_Appserver must
 * run first to build that channel. ProgramLogin stores its input so that InicializaServer can
 * rebuild the channel and log in again after a connection loss. COM variants are adapted before
 * they are sent: DBNull becomes a one-element array holding an empty string, and AS_GetRecords
 * also wraps a single value in an array. Service faults and other errors are rethrown as
 * COMException; some methods reconnect and retry once, while others report the inactivity message.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace KEd3coemBD
{

    [Guid("408BA89C-3A03-46CC-8080-C13BC43E3F65")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KEd3coemBD.KEd3coem")]
    public class KEd3coem : IKEd3coem, IAppServer, IDisposable
    {
        /// <summary>
        /// Every call goes through this channel. It is null until Set_Appserver runs, so an earlier
        /// call fails inside its try and reaches the caller as a COMException naming
        /// NullReferenceException.
        /// </summary>
        private ServiceReference.IKEd3coemWCF com;
        /// <summary>
        /// ProgramLogin keeps its login input here so that InicializaServer can replay it; the next
        /// two fields receive the output and error text of that replay.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The address arguments from the last Set_Appserver call, which InicializaServer reuses
        /// when it rebuilds the channel.
        /// </summary>
        private string g_server;
        private string g_port;

        /// <summary>
        /// Text appended to the exception type name when a timeout, and in several methods a
        /// communication failure, is reported to COM.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        #region IAppServer Members

        /// <summary>
        /// Passes the call to the service and turns a null result into DBNull.Value, so the COM
        /// caller gets a null variant and not an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ret_value;
            try
            {
                ret_value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret_value == null) return System.DBNull.Value;
                return ret_value;
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException)
            {
                // On a lost connection or a timeout, the channel is rebuilt and logged in again,
                // and the call is repeated once. The repeat is outside the try, so its exceptions
                // reach the caller unwrapped, and a failed re-login surfaces as the COMException
                // from InicializaServer.
                InicializaServer();
                ret_value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret_value == null) return System.DBNull.Value;
                return ret_value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                ret_value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret_value == null) return System.DBNull.Value;
                return ret_value;
            }
            catch (Exception Exc)
            {
                // The exception type's full name is joined to the message with no separator, for
                // example "System.InvalidCastException" followed directly by its text.
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        /// <summary>
        /// The service contract takes Params as object[], so the COM variant is converted first.
        /// DBNull becomes {""}, a single value such as 5 becomes {5}, and an array is passed as it
        /// is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent to the service as an empty string.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] t;
            if (Params is object[]) t = (object[])Params;
            else
            {
                t = new object[1];
                t[0] = Params;
            }

            try
            {
                // t is passed by ref, but whatever the service writes back into it stays local;
                // the caller's Params is not updated from it.
                object ret_value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref t, ref OwnerData);

                //Need special treatment for Params
                Params = "";
                return ret_value;
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object ret_value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref t, ref OwnerData);
                Params = "";
                return ret_value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object ret_value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref t, ref OwnerData);
                Params = "";
                return ret_value;
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        /// <summary>
        /// Data must be an object[] or DBNull. The cast runs before the try, so any other value
        /// escapes as InvalidCastException and not as COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] t;
            if (!(Data is DBNull)) t = (object[])Data;
            else
            {
                t = new object[1];
                t[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, t);
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException)
            {
                // Only a communication failure reconnects and retries here. A timeout is reported
                // with the inactivity message, without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, t);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        /// <summary>
        /// Follows the same error handling as AS_DataRequest: it retries once after a reconnect on
        /// a communication failure and reports the inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        /// <summary>
        /// OwnerData comes back through ref only when a call completes. If an exception occurs, the
        /// caller keeps its own value.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        /// <summary>
        /// Row is passed to the service unchanged, with no DBNull or array conversion. The error
        /// handling matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        /// <summary>
        /// This call never reconnects. A communication failure becomes a COMException carrying only
        /// its message, and a timeout becomes the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }
        #endregion


        /// <summary>
        /// The contract requires sessions, so each new channel starts its own session, and the
        /// stored login is repeated on it. Callers run this only from catch blocks and then repeat
        /// their request.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_server, g_port);
            // Replays the login arguments that the last ProgramLogin call stored in g_data_in. Its
            // result 1 counts as a failed re-login, and its error text becomes the COM error.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// This method does not log in. After it replaces the channel, the session on the new
        /// channel has no login until ProgramLogin runs.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            this.g_server = valueA;
            this.g_port = valueB;
            // Closes the previous channel, or aborts it where it can't be closed, and replaces it.
            // The address values are kept so that InicializaServer can rebuild the same connection.
            if (this.com != null)
            {
                try
                {
                    ((IClientChannel)this.com).Close();
                }
                catch (Exception)
                {
                    ((IClientChannel)this.com).Abort();
                }
            }
            // Set_Appserver and Dispose cast this channel to IClientChannel, so the wrapper's
            // Channel has to implement that interface.
            this.com = (new KactusDiscovery.ServiceWrapper<ServiceReference.IKEd3coemWCF>(valueA, valueB)).Channel;
        }

        private void OnChannelFaulted(Object sender, EventArgs e)
        {
        }
        
        #region IDisposable Support


        /// <summary>
        /// A faulted channel is aborted because Close throws on a faulted WCF channel; any other
        /// channel is closed, and errors from Close reach the caller. com is not cleared, so later
        /// calls still use the closed channel.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                IClientChannel channel = (IClientChannel)this.com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the service's result code. InicializaServer treats 1 as a failed login, and the
        /// communication and timeout handlers below also return 1.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so even an input that fails to
                // cast or to log in becomes the one that InicializaServer replays.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the last catch turns
                // into a COMException with only its message.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int intout;

                intout = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;

                return intout;
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException Exc)
            {
                // A communication failure or timeout during login returns 1, as a refused login
                // does, with the exception text in p_txtError. No exception is thrown and
                // p_data_out is 0, not an array.
                p_data_out = 0;
                p_txtError = Exc.Message;

                return 1;
            }
            catch (TimeoutException Exc)
            {
                p_data_out = 0;
                p_txtError = Exc.Message;

                return 1;
            }
            catch (Exception Exc)
            {
                // Unlike most methods in this class, the COMException carries only the message,
                // without the exception type name.
                throw new COMException(Exc.Message);
            }

        }

        /// <summary>
        /// pDataIN must be an object[] or DBNull, because the cast happens before the try. DBNull
        /// is sent as {""}.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p;
            if (pDataIN is DBNull)
            {
                p = new object[1];
                p[0] = "";
            }
            else
            {
                p = (object[])pDataIN;
            }

            try
            {
                object[] x;
                int intout = com.Generic(p, out x);
                pDataOUT = x;
                return intout;
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException Exc)
            {
                // Communication failures and timeouts both become the inactivity message, and no
                // reconnect is tried.
                throw new COMException(Exc.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }
        /// <summary>
        /// From here on, the exception type name and the text are separated by two spaces. Neither
        /// failure case reconnects.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }
        }
        /// <summary>
        /// Forwards the program code and reports errors the same way as BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }
        }
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Here the cast is inside the try, so a non-array input, including DBNull, becomes
                // a COMException that names InvalidCastException.
                object[] z = (object[])pArrPrograma;
                object[] x;
                com.BuscarPathProgramaArreglo(z, pStParams, pStTipUsua, pStCodUsua, out x);
                pDataOUT = x;
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }
        }
        /// <summary>
        /// The input must be an object[], because there is no DBNull conversion. The service's
        /// result is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] p = (object[])pDataIN;
                return com.GenerarRMT(p);
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }
        }
        /// <summary>
        /// The input must be an object[]. A failure while sending is reported without a reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] p = (object[])pDataIN;
                com.AsignaEmpresa(p);
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }
        }
        /// <summary>
        /// Among the non-AS_ calls besides ProgramLogin, this is the only one that reconnects and
        /// retries once after a communication failure or a timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {               
                object[] p = (object[])pDataIN;
                object[] s;
                int i = com.EjecutarSQL(p, out s, out pStError);
                pDataOUT = s;
                return i;
            }
            catch (FaultException Exc)
            {
                throw new COMException(Exc.Message);
            }
            catch (CommunicationException)
            {
                // The cast is repeated because the array from the try block is out of scope here.
                // The retry runs outside any try, so its exceptions reach the caller unwrapped.
                InicializaServer();
                object[] p = (object[])pDataIN;
                object[] s;
                int i = com.EjecutarSQL(p, out s, out pStError);
                pDataOUT = s;
                return i;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] p = (object[])pDataIN;
                object[] s;
                int i = com.EjecutarSQL(p, out s, out pStError);
                pDataOUT = s;
                return i;

            }
            catch (Exception Exc)
            {
                // Any other error, including an InvalidCastException from a non-array input, is
                // reported with its type name, two spaces and its message.
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }

            
        }

    }
}
