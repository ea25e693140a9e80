/*
 * Exposes a remote business service to COM clients: KSoUbifi implements a COM-visible interface
 * plus Midas.IAppServer, and forwards every call to a WCF channel of type IKSoUbifiWCF.
 * Set_Appserver must run first because it builds that channel, and ProgramLogin records its input
 * so that InicializaServer can rebuild the channel and log in again with the same values. On a
 * CommunicationException, six of the seven IAppServer methods and EjecutarSQL reconnect this way
 * and repeat the call once. Other failures, and most timeouts, become a COMException for the
 * caller. Dispose closes or aborts the channel.
 */
namespace KSoUbifiBD {
    using KactusDiscovery;
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// COM contract for the non-IAppServer operations; the fixed GUID is the interface identity
    /// that COM clients bind to, so changing it breaks registered clients.
    /// </summary>
    [GuidAttribute("CFD0FDCE-AF95-4E7B-BC18-878AA69A2B59")]
    [ComVisible(true)]
    public interface IKSoUbifi {
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        Int32 GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual publishes a class interface usable both early and late bound, and the ProgID lets
    /// script or Automation clients create the object by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [GuidAttribute("2C112C9A-E741-4559-A6C6-6398F24C4979")]
    [ProgIdAttribute("KSoUbifiBD.KSoUbifi")]
    [ComVisible(true)]
    public class KSoUbifi : IKSoUbifi, Midas.IAppServer, IDisposable {
        /// <summary>
        /// WCF channel that every operation goes through; it stays null until Set_Appserver runs,
        /// and a call made before that fails inside its try block and reaches the caller as a
        /// COMException.
        /// </summary>
        private KSoUbifiBD.ServiceReference.IKSoUbifiWCF com;
        /// <summary>
        /// Text appended to timeout errors and some communication errors, asking the user to log in
        /// again after inactivity.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last input passed to ProgramLogin, replayed by InicializaServer when a session has to be
        /// re-established.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of the automatic re-login; nothing else in the class reads it.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint values kept from Set_Appserver so that InicializaServer can rebuild the same
        /// channel.
        /// </summary>
        string g_appServer;
        string g_service;

        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and repeats the stored login. It
        /// must only run after both Set_Appserver and ProgramLogin have run once, otherwise it logs
        /// in with null data.
        /// </summary>
        private void InicializaServer() {
            this.Set_Appserver(this.g_appServer, this.g_service);
            // A result of 1 is a failed login: a refused one, a dropped connection or a timeout.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1) {
                // Any other result than 1 counts as success here, so the caller's original
                // operation is then retried on the new channel.
                throw new COMException(this.g_Txterror);
            }
        }

        public void Set_Appserver(String valueA, String valueB) {
            g_appServer = valueA;
            g_service = valueB;
            // The old channel is replaced without being closed. The new one starts without a
            // session, which is why a login has to follow.
            this.com = new ServiceWrapper<ServiceReference.IKSoUbifiWCF>(valueA, valueB).Channel;
        }

        #region IAppServer Members

        /// <summary>
        /// FaultException derives from CommunicationException, so its catch must stay first;
        /// otherwise a server-side fault would trigger a reconnect and a second attempt instead of
        /// reporting the fault.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            Object resp = null;

            try {
                resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is mapped to DBNull so the COM caller receives a Null variant
                // rather than an empty one.
                if (resp == null) {
                    return System.DBNull.Value;
                } else {
                    return resp;
                }

            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException) {
                // The retry runs inside the catch block, so if the reconnect or the second call
                // fails, the exception is not handled by this method's later catch clauses and
                // reaches the caller unwrapped.
                InicializaServer();
                resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (resp == null) {
                    return System.DBNull.Value;
                } else {
                    return resp;
                }

            } catch (TimeoutException te) {
                // The server may have applied the changes already, so they are not sent again.
                throw new COMException(te.GetType().FullName + Message);
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The WCF contract needs a non-null command string and an object[] of parameters, so the
        /// COM values are normalised before the call.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) {

            if (CommandText == null) CommandText = "";
            // Example: a DBNull Params becomes "" here and is then wrapped as a one-element array
            // [""]. A plain value such as 5 becomes [5], and an existing object[] is passed
            // through unchanged.
            if (Params is System.DBNull) Params = "";

            object[] parameter;
            if(Params is object[] && !(Params is System.DBNull)){
                parameter = (object[])Params;
            } else {
                parameter = new object[1];
                parameter[0] = Params;
            }

            object resp;

            try {
                resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameter, ref OwnerData);
                // The caller's Params is always handed back as "", so values the server writes
                // into the parameter array are not returned to COM.
                Params = "";
                return resp;
            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException) {
                InicializaServer();
                resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameter, ref OwnerData);
                Params = "";
                return resp;
            } catch (TimeoutException) {
                InicializaServer();
                resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameter, ref OwnerData);
                Params = "";
                return resp;
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data) {

            object[] parameter;

            // Data must be DBNull or an object[]. This cast runs before the try block, so an
            // InvalidCastException reaches the caller without being turned into a COMException.
            if (!(Data is System.DBNull)) {
                parameter = (object[])Data;
            } else {
                parameter = new object[1];
                parameter[0] = "";
            }

            try {
                return com.AS_DataRequest(ProviderName, parameter);
            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parameter);

            } catch (TimeoutException te) {
                throw new COMException(te.GetType().FullName + Message);
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames() {
            try {

                // Takes no arguments, so the retry after a reconnect can repeat the call exactly.
                return com.AS_GetProviderNames();

            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_GetProviderNames();
            } catch (TimeoutException te) {
                throw new COMException(te.GetType().FullName + Message);
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {

            try {

                // OwnerData is passed by reference so that the server's changes flow back to the
                // caller, including on the retried call.
                return com.AS_GetParams(ProviderName, ref OwnerData);

            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (TimeoutException te) {
                throw new COMException(te.GetType().FullName + Message);
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {

            try {

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (TimeoutException te) {
                throw new COMException(te.GetType().FullName + Message);
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// No retry here: a communication failure surfaces with its own message, which avoids
        /// running a command twice.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            try {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException communicationEx) {
                throw new COMException(communicationEx.Message);
            } catch (TimeoutException te) {
                throw new COMException(te.GetType().FullName + Message);
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError) {
            try {
                object[] x;
                g_data_in = p_data_in;
                // g_data_in is stored before the call, so even a failed login becomes the data
                // that InicializaServer replays. A p_data_in that is not an object[] fails this
                // cast and reaches the caller as a COMException carrying only the message.
                int respuesta = com.ProgramLogin((object[])p_data_in, out x, out p_txtError);
                p_data_out = x;
                return respuesta;
            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException communicationEx) {
                // Transport failures are reported through the return value 1 with the error text,
                // not as exceptions; InicializaServer relies on this contract. p_data_out becomes
                // a boxed 0, not an array.
                p_data_out = 0;
                p_txtError = communicationEx.Message;
                return 1;
            } catch (TimeoutException te) {
                p_data_out = 0;
                p_txtError = te.Message;
                return 1;
            } catch (Exception e) {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT) {

            object[] a;

            // Same normalisation as AS_DataRequest: DBNull becomes [""]. Any other value must be
            // an object[], and the cast sits outside the try block.
            if (pDataIN is System.DBNull) {
                a = new object[1];
                a[0] = "";

            } else {
                a = (object[])pDataIN;
            }

            try {
                object[] x;
                int respuesta = com.Generic(a, out x);
                pDataOUT = x;
                return respuesta;

            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException communicationEx) {
                // Generic neither reconnects nor retries; a dropped connection is reported with
                // the inactivity text so that the user logs in again.
                throw new COMException(communicationEx.GetType().FullName + Message);
            } catch (TimeoutException te) {
                throw new COMException(te.GetType().FullName + Message);
            }

            catch (Exception e) {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor() {

            try {

                // From this method on, the error text puts two spaces between the exception type
                // name and the message.
                return com.BuscarFechaServidor();

            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException communicationEx) {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException te) {
                throw new COMException(te.GetType().FullName + "  " + Message);

            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg) {

            try {
                com.ActualizarSalidas(pStCodProg);

            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException communicationEx) {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException te) {
                throw new COMException(te.GetType().FullName + "  " + Message);
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT) {
            try {
                // Each array argument is cast inside the try, so a wrong type arrives at the COM
                // caller as a COMException prefixed with the InvalidCastException type name.
                object[] programa = (object[])pArrPrograma;
                object[] dataout;

                com.BuscarPathProgramaArreglo(programa, pStParams, pStTipUsua, pStCodUsua, out dataout);

                // The out value is the server's object[] boxed as object, which COM receives as a
                // variant array.
                pDataOUT = dataout;

            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException communicationEx) {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException te) {
                throw new COMException(te.GetType().FullName + "  " + Message);
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN) {
            try {
                // The argument must already be an object[]; unlike Generic, DBNull is not accepted
                // and fails the cast.
                object[] RMT = (object[])pDataIN;

                return com.GenerarRMT(RMT);

            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException communicationEx) {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException te) {
                throw new COMException(te.GetType().FullName + "  " + Message);
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN) {
            try {
                // Returns nothing, so callers only learn of a failure through the COMException.
                object[] idEmpresa = (object[])pDataIN;
                com.AsignaEmpresa(idEmpresa);
            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException communicationEx) {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            } catch (TimeoutException te) {
                throw new COMException(te.GetType().FullName + "  " + Message);
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// Communication failures reconnect and run the statement once more, but a timeout does
        /// not, because the statement may already have run on the server.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError) {

            try {
                object[] a = (object[])pDataIN;
                object[] x;

                int respuesta = com.EjecutarSQL(a, out x, out pStError);
                pDataOUT = x;

                return respuesta;
            } catch (FaultException faultEx) {
                throw new COMException(faultEx.Message);
            } catch (CommunicationException) {
                InicializaServer();

                // The cast and the locals are repeated because variables declared in the try block
                // are out of scope in the catch. A failure in this retry escapes unwrapped, as in
                // AS_ApplyUpdates.
                object[] a = (object[])pDataIN;
                object[] x;

                int respuesta = com.EjecutarSQL(a, out x, out pStError);
                pDataOUT = x;

                return respuesta;
            } catch (TimeoutException te) {
                // The server may have run the statement already, so it is not sent again.
                throw new COMException(te.GetType().FullName + "  " + Message);
            } catch (Exception e) {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e) {
        }

        #region IDisposable Members

        /// <summary>
        /// WCF does not allow Close on a faulted channel, so Abort is used in that state. The cast
        /// works because WCF channel proxies implement IClientChannel. com is not cleared
        /// afterwards.
        /// </summary>
        public void Dispose() {
            if (com != null) {
                if (((IClientChannel)com).State == CommunicationState.Faulted) {
                    ((IClientChannel)com).Abort();
                } else {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion
    }
}
