/*
 * Exposes a remote data service to COM clients by forwarding each call to a WCF channel and
 * turning failures into COMException. Set_Appserver must run first, because it records the server
 * and service names and builds the channel held in com; until then, every forwarding method finds
 * com null. ProgramLogin stores its input so that InicializaServer can later rebuild the channel
 * and replay the same login. Several methods catch a CommunicationException or TimeoutException,
 * call InicializaServer, and retry the call once on the new channel; the others simply report the
 * failure. Dispose closes the channel when it is healthy and aborts it when it has faulted.
 */
using System;
using System.ServiceModel;
using KactusDiscovery;
using System.Runtime.InteropServices;

namespace KSoProbaBD
{
    /// <summary>
    /// COM-visible contract listing the methods a COM client can call; the fixed Guid gives the
    /// interface a stable identity in the registry, so COM callers keep binding to it across
    /// rebuilds.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("71742A21-C3E6-4CED-A99D-35C635662F95")]
    public interface IKSoProba
    {


        void Set_Appserver(string pStServidor, string pStServicio);


        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
                                                string pStTipUsua, string pStCodUsua,
                                                out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);



    }





    /// <summary>
    /// Forwards both the IKSoProba methods and the Midas.IAppServer AS_ methods to the same WCF
    /// channel. AutoDual exposes the class members to late-bound and early-bound COM callers alike.
    /// Methods whose failure handling calls InicializaServer depend on an earlier ProgramLogin,
    /// because that is the only place g_data_in is set.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("85DD1E18-B6ED-4C3C-8B23-8A9C2D74FFFF")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [ProgId("KSoProbaBD.KSoProba")]
    public class KSoProba : IKSoProba, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Current channel to the service; it is replaced by every call to Set_Appserver, and every
        /// forwarding method uses whatever it holds at call time.
        /// </summary>
        ServiceReference.IKSoProbaWCF com;

        /// <summary>
        /// Inactivity notice appended to the exception type name when a call fails on a
        /// communication error or timeout, so the COM user is asked to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input saved by ProgramLogin; InicializaServer replays it on a fresh channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the replayed login's output; nothing in this class reads it afterwards.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from the replayed login; it becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;

        /// <summary>
        /// Server and service names kept so InicializaServer can rebuild the channel without the
        /// caller supplying them again.
        /// </summary>
        string g_servidor;
        string g_servicio;



        /// <summary>
        /// Constructor de la Clase KSoProba
        /// </summary>
        public KSoProba() { }

        /// <summary>
        /// Rebuilds the channel and repeats the last login, which is needed because the contract
        /// declares SessionMode.Required, so a new channel carries no logged-in session. If the
        /// login returns 1, including the case where ProgramLogin caught a communication error or
        /// timeout, a COMException with the error text is thrown and the caller's retry never runs.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }


        /// <summary>
        /// Función para inicializar los objetos segun sea el entorno Appservers * SERVIDOR *
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            // Stored before the channel is built so a later InicializaServer reuses the same
            // endpoint.
            g_servidor = pStServidor;
            g_servicio = pStServicio;

            com = new ServiceWrapper<ServiceReference.IKSoProbaWCF>(pStServidor, pStServicio).Channel;

        }


        void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Función para liberar Memoria de Objeto KSoProba
        /// </summary>
        public void Dispose()
        {
            // A null com means Set_Appserver was never called, so there is nothing to release.
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead,
                // which tears it down without the closing handshake.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();

            }
        }




        //----- Metodos Appserver
        /// <summary>
        /// Función AS_ApplyUpdates
        /// </summary>
        /// <returns>ErrorCount: Número de registros con errores</returns>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its clause must come first to
            // report service-side faults directly instead of treating them as a lost connection
            // and retrying. TimeoutException is not a CommunicationException, so it needs its own
            // clause.
            try
            {
                object value;

                value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);


                // A null result becomes DBNull.Value, which COM interop passes as a Null variant
                // rather than an empty object reference.
                if (value == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return value;
                }


            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // A communication failure triggers a channel rebuild and login replay, then one
                // retry. An exception thrown by the retry is not handled by the sibling catch
                // clauses, so it leaves the method unwrapped.
                InicializaServer();

                object value;
                value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (value == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return value;
                }
            }
            catch (TimeoutException)
            {
                // Open a new WCFChannel
                InicializaServer();

                object value;

                // The timeout path repeats the same single retry on the rebuilt channel.
                value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);


                if (value == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return value;
                }
            }
            catch (Exception e)
            {
                // Any other exception reaches COM with its full type name prefixed, so the client
                // can tell, for example, an InvalidCastException from a service error.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }




        /// <summary>
        /// Función AS_GetRecords - Consulta SELECT de la BD.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is replaced by an empty string before it is sent to the service.
            if (CommandText == null) CommandText = "";

            // A DBNull Params becomes an empty string, which the next step wraps as a one-element
            // array { "" }.
            if (Params is DBNull) Params = "";

            object[] arrpa;
            // The service expects object[], so a non-array value is wrapped. For example, Params =
            // 5 is sent as { 5 }, while an array the caller passes is sent as it is.
            if (Params is object[])
            {
                if (Params is DBNull) arrpa = new object[] { "" };
                else arrpa = ((object[])Params);
            }
            else
                arrpa = new object[] { Params };


            try
            {
                // arrpa is passed by ref, but the caller's Params comes back as an empty string;
                // any values the service writes into arrpa are not copied back.
                object value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrpa, ref OwnerData);
                Params = "";
                return value;

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Same recovery as AS_ApplyUpdates: rebuild, log in again, retry once with the
                // already prepared arrpa.
                InicializaServer();

                object value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrpa, ref OwnerData);
                Params = "";
                return value;
            }
            catch (TimeoutException)
            {
                // Open a new WCFChannel
                InicializaServer();

                object value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrpa, ref OwnerData);
                Params = "";
                return value;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Función AS_DataRequest
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {


            object[] argpa;

            // DBNull becomes { "" }. Any other value is cast to object[] outside the try, so a
            // non-array Data raises InvalidCastException directly to the caller, not as a
            // COMException.
            if (Data is DBNull)
            {
                argpa = new object[] { "" };
            }
            else
            {
                argpa = ((object[])Data);
            }


            try
            {
                return com.AS_DataRequest(ProviderName, argpa);

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // A connection failure is retried once after InicializaServer. A timeout is not
                // retried and is reported with the inactivity notice.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, argpa);
            }
            catch (TimeoutException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Función AS_GetProviderNames
        /// </summary>
        public object AS_GetProviderNames()
        {
            // Takes no arguments and goes straight to the service; it uses the same recovery
            // pattern as AS_GetParams and AS_RowRequest.
            try
            {

                return com.AS_GetProviderNames();

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetProviderNames();

            }
            catch (TimeoutException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Función AS_GetParams
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {

                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // OwnerData is passed by ref again on the retry, so the caller receives whatever
                // value the second call leaves in it.
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Función AS_RowRequest
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Retried once on the rebuilt channel, and only for communication errors; a
                // timeout is reported without a retry.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }



        /// <summary>
        /// Función AS_Execute
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            // Unlike the other AS_ methods, AS_Execute never retries: every failure, including a
            // lost connection, is reported as a COMException.
            try
            {

                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (TimeoutException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }




        #region Metodos propios del DLL

        /// <summary>
        /// Función ProgramLogin - Verifica la valides del usuario y del programa
        /// </summary>
        /// <returns>0:Informacion válida 1:Información invalida</returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call so that it is still available for replay even
                // if this login fails.
                g_data_in = p_data_in;

                // The cast throws InvalidCastException for a non-array value, which the last
                // clause reports as a COMException with its message only. A null value casts to a
                // null array.
                object[] param_in = (object[])p_data_in;
                object[] param_out;

                // The service's return code is passed through unchanged; the summary documents 0
                // as valid and 1 as invalid.
                int sqlResult = com.ProgramLogin(param_in, out param_out, out p_txtError);
                p_data_out = param_out;

                return sqlResult;




            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException e)
            {
                // Connection failures and timeouts do not throw. They come back as return code 1
                // with the exception message in p_txtError and 0 in p_data_out, which is the shape
                // InicializaServer checks for.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }






        /// <summary>
        /// Función Generica
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p_wsParam;

            // A DBNull input is sent as { "" }. Any other value is cast outside the try, so a
            // non-array raises InvalidCastException directly to the caller.
            if (pDataIN is DBNull) p_wsParam = new object[] { "" };
            else p_wsParam = ((object[])pDataIN);


            try
            {
                object[] p_param;

                // Generic has no retry: a communication error or timeout is reported at once with
                // the inactivity notice.
                int sqlResult = com.Generic(p_wsParam, out p_param);

                pDataOUT = p_param;

                return sqlResult;

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + Message);
            }
            catch (TimeoutException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Función BuscarFechaServidor - Buscar la fecha del servidor
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the service's clock value. No retry is attempted; the messages here
                // separate the type name from the text with two spaces.
                return com.BuscarFechaServidor();

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }










        /// <summary>
        /// Función ActualizarSalidas
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Fire-and-forget from the caller's view: no result is returned, and any failure
                // reaches COM as an exception.
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Función BuscarPathProgramaArreglo
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
                                                        string pStTipUsua, string pStCodUsua,
                                                        out object pDataOUT)
        {
            try
            {

                // The program list must be an object[]; otherwise the last clause reports the
                // InvalidCastException as a COMException.
                object[] param_in = (object[])pArrPrograma;
                object[] param_out;

                // The service fills param_out, which is handed back as pDataOUT without change.
                com.BuscarPathProgramaArreglo(param_in, pStParams, pStTipUsua, pStCodUsua, out param_out);

                pDataOUT = param_out;

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Función GenerarRMT
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast sits inside the try, so a non-array input is reported as a
                // COMException, unlike in Generic and AS_DataRequest.
                object[] param_in = (object[])pDataIN;

                return com.GenerarRMT(param_in);

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }



        /// <summary>
        /// Función AsignaEmpresa
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] param_in = (object[])pDataIN;

                // Same failure mapping as GenerarRMT, with no result returned.
                com.AsignaEmpresa(param_in);

            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Función EjecutarSQL
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] param_in = (object[])pDataIN;
                object[] param_out;

                // pStError comes straight from the service; it is only assigned on paths that
                // reach the service call.
                int respuesta = com.EjecutarSQL(param_in, out param_out, out pStError);

                pDataOUT = param_out;
                return respuesta;



            }
            catch (FaultException fault)
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Both connection failures and timeouts trigger a rebuild, a login replay and one
                // retry. The input is cast again because the try block's locals are not in scope
                // here.
                InicializaServer();

                object[] param_in = (object[])pDataIN;
                object[] param_out;

                int respuesta = com.EjecutarSQL(param_in, out param_out, out pStError);

                pDataOUT = param_out;
                return respuesta;

            }
            catch (TimeoutException)
            {
                InicializaServer();

                object[] param_in = (object[])pDataIN;
                object[] param_out;

                // A failure of this retry propagates unwrapped, and a failed replayed login
                // surfaces as the COMException thrown by InicializaServer.
                int respuesta = com.EjecutarSQL(param_in, out param_out, out pStError);

                pDataOUT = param_out;
                return respuesta;


            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        #endregion


    }
}
