/*
 * Exposes a COM object that relays each call to a session-based WCF channel of type IClaprService.
 * It turns COM variant arguments into object arrays and every caught exception into a
 * COMException. Set_Appserver must run first to create the channel, then ProgramLogin, and both
 * cache their inputs in fields. When six of the seven AS_ methods get a CommunicationException,
 * InicializaServer rebuilds the channel from those cached values, replays the login and repeats
 * the call once. AS_Execute and the IKSlClapr members never retry. Dispose closes a healthy
 * channel and aborts a faulted one.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KSlClaprBD.ServiceReference;

namespace KSlClaprBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("09AEF201-BDB9-4940-9B0D-E88E5E39255E")]
    [ProgId("KSlClaprBD.KSlClapr")]
    public class KSlClapr : IKSlClapr, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed text appended after the exception type name for timeouts in every method except
        /// ProgramLogin. It is also used for communication failures in the IKSlClapr members other
        /// than ProgramLogin.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs. It is cast to IClientChannel whenever its state is read
        /// or it is aborted or closed.
        /// </summary>
        private IClaprService com;
        /// <summary>
        /// Input of the most recent ProgramLogin call, replayed by InicializaServer after a
        /// communication failure.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        /// <summary>
        /// Filled by the replayed login, and used as the COMException text when that replay returns
        /// nonzero.
        /// </summary>
        private String g_Txterror;
        /// <summary>
        /// The arguments of the last Set_Appserver call, kept so InicializaServer can rebuild an
        /// identical channel.
        /// </summary>
        private String g_valueA;
        private String g_valueB;

        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor. No
        /// channel exists until Set_Appserver is called.
        /// </summary>
        public KSlClapr()
        {

        }

        /// <summary>
        /// Depends on earlier Set_Appserver and ProgramLogin calls having filled the cached fields.
        /// Because ProgramLogin turns a timeout into a -1 return, a replay that times out also ends
        /// here as a COMException carrying the timeout text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppServer Members

        /// <summary>
        /// A null reply is handed back to the COM caller as DBNull.Value rather than null, on both
        /// the first attempt and the retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;

            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException e)
            {
                // Service faults keep only their own message, with no type name prefix.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block. A second failure there therefore leaves
                // the method as the raw exception, not as a COMException from the sibling catch
                // clauses.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes an empty
        /// string, and Params always reaches the service as an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            Object[] ls_Params;
            object result;

            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull is replaced first, so it ends up wrapped by the next check. For example,
            // DBNull becomes [""], a lone string "x" becomes ["x"], and an object[] passes through
            // unchanged.
            if (Params is DBNull)
            {
                Params = "";
            }

            if (Params is object[]
                && !(Params is DBNull))
            {
                ls_Params = (object[])Params;
            }
            else
            {
                ls_Params = new object[1];
                ls_Params[0] = Params;
            }

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ls_Params, ref OwnerData);
                // Whatever the service wrote back into ls_Params is discarded. The caller's Params
                // is always reset to an empty string after a successful call.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ls_Params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// A DBNull argument becomes the one-element array [""]. The cast runs outside the try, so
        /// a non-array argument escapes as an InvalidCastException rather than a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] ls_data;
            
            if (Data is DBNull)
            {
                ls_data = new object[1];
                ls_data[0] = "";
            }
            else
            {
                ls_data = (object[])(Data);
            }

            try
            {
                return com.AS_DataRequest(ProviderName, ls_data);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, ls_data);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Takes no arguments, so it only forwards the call, with the same reconnect-and-retry path
        /// as the other AS_ methods.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Forwards OwnerData by reference, so any change the service makes to it reaches the COM
        /// caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Passes Row through unchanged, with no DBNull or array conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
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
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Params and OwnerData are forwarded without normalization.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Unlike the other AS_ methods, a communication failure here is not retried. It
                // becomes a COMException with just the exception's message.
                throw new COMException(e.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }
        #endregion
        
        #region IKSlClapr Members

        /// <summary>
        /// The input is cached before the call, so even a failed login becomes the data that
        /// InicializaServer replays. A timeout is not thrown: it returns -1 with p_data_out set to 0
        /// and the timeout text in p_txtError. A non-array input fails the cast inside the try and
        /// comes back as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                Object[] ls_data_in = (Object[])p_data_in;
                object[] ls_data_out;
                // p_txtError is filled straight from the service's output, while the returned
                // array is widened to object only after the call succeeds.
                int returnValue = com.ProgramLogin(ls_data_in, out ls_data_out, out p_txtError);

                p_data_out = ls_data_out;

                return returnValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                if (((IClientChannel)com).State != CommunicationState.Opened)
                {
                    throw new COMException(e.Message);
                }

                throw new COMException(e.Message);
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return -1;
            }
            catch (System.Exception exc)
            {
                // Other failures, including the cast error, keep only their message, without the
                // type name the other members prepend.
                throw new COMException(exc.Message);
            }
        }

        /// <summary>
        /// Handles DBNull the same way as AS_DataRequest, turning it into [""]. The cast sits
        /// outside the try, so a non-array input is thrown as InvalidCastException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] ls_DataIn;

            if (pDataIN is DBNull)
            {
                ls_DataIn = new object[1];
                ls_DataIn[0] = "";
            }
            else
            {
                ls_DataIn = (Object[])pDataIN;
            }

            try
            {
                object[] ls_data_out;
                int returnValue = com.Generic(ls_DataIn, out ls_data_out);

                pDataOUT = ls_data_out;
                return returnValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {                
                // Communication failures are not retried here. They report the exception type
                // followed by the fixed inactivity text instead of the underlying message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {                 
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime unchanged. Every error text from here to EjecutarSQL puts
        /// two spaces between the type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Sends the string as given; a null value is forwarded as is.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {               
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try, so a non-array pArrPrograma comes back as a COMException
        /// naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                Object[] ls_DataIn = (Object[])pArrPrograma;
                object[] ls_data_out;
                com.BuscarPathProgramaArreglo(ls_DataIn, pStParams, pStTipUsua, pStCodUsua, out ls_data_out);

                pDataOUT = ls_data_out;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result directly, and a failure never yields a default
        /// value.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] ls_DataIn = (Object[])pDataIN;
                return com.GenerarRMT(ls_DataIn);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Same wrapping as GenerarRMT, but nothing comes back from the service on success.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] ls_DataIn = (Object[])pDataIN;
                com.AsignaEmpresa(ls_DataIn);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// pStError is written by the service call itself. On any exception the method throws, so
        /// neither out value reaches the caller.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] ls_DataIn = (Object[])pDataIN;
                object[] ls_data_out;
                int returnValue = com.EjecutarSQL(ls_DataIn, out ls_data_out, out pStError);

                pDataOUT = ls_data_out;
                return returnValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        #endregion
        
        /// <summary>
        /// This must be called before any other member, because until then com is null. It replaces
        /// the channel every time, aborting the previous one, and is also used by the reconnect path.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Cached before the channel is built, so InicializaServer can later rebuild the
            // channel with the same values.
            g_valueA = valueA;
            g_valueB = valueB;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The channel comes from the wrapper's Channel property. All later calls, including
            // retries, use this instance until the next Set_Appserver.
            com = new ServiceWrapper<IClaprService>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// A faulted WCF channel is aborted, because Close on a faulted channel throws. Any other
        /// state gets a normal Close. com is left non-null afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
