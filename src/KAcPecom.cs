/*
 * Exposes a COM-visible component that forwards each call to a WCF service proxy held in com,
 * converting COM-style object arguments to and from the object[] arrays the service contract uses.
 * Set_Appserver has to run first: it stores host and port and builds the channel. ProgramLogin
 * stores its input so that InicializaServer can later rebuild the channel and log in again with
 * the same data. Some calls retry once through InicializaServer after a CommunicationException,
 * and a few also after a TimeoutException; most other failures are rethrown as COMException.
 * Dispose closes the channel, or aborts it if it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KAcPecomBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KAcPecomBD
{
    /// <summary>
    /// The fixed GUID identifies this interface to COM clients, and COM binds by slot order, so
    /// reordering or removing members breaks clients that are already compiled against it.
    /// </summary>
    [Guid("5F71D806-83EF-4B21-BA89-5FCA8E280D47"),   
    ComVisible(true)]
    public interface IKAcPecom
    {
        /// <summary>
        /// Must be called before any other member, because the proxy stays null until this runs.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns the service result; on a channel or timeout failure it returns 0 with the error
        /// text instead of throwing.
        /// </summary>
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
    /// COM clients create this class through the ProgId, and AutoDual exposes all its public
    /// members, including the IAppServer ones.
    /// </summary>
    [Guid("2CBD688A-27D4-4E7B-8409-2382D0873652"),
        ClassInterface(ClassInterfaceType.AutoDual),
        ComVisible(true),
        ProgId("KAcPecomBD.KAcPecom")]
    public class KAcPecom : IKAcPecom, IAppServer, IDisposable
    {
         /// <summary>
         /// Proxy that every forwarding method dereferences; Set_Appserver replaces it on each
         /// call.
         /// </summary>
         IKAcPecomWCF com;

        /// <summary>
        /// Last login input, replayed by InicializaServer when the channel has to be rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Outputs of the replayed login; only g_Txterror is read, as the message of the exception
        /// InicializaServer throws.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Remembered so that InicializaServer can rebuild the channel without the caller passing
        /// them again.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Spanish text for the user, appended after the exception type name in place of the
        /// exception's own message for channel and timeout failures.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// A null result is mapped to DBNull.Value, so the COM caller gets a null variant rather
        /// than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object valor;            
            try
            {
                valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (valor == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return valor;
                }
            }
            catch (FaultException Fe)
            {
                // A fault is an error reported by the service itself, so the channel is still
                // usable; its message is passed on without reconnecting.
                throw new COMException(Fe.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt and the call retried once. The retry sits outside the
                // try, so a second failure reaches the caller as the raw exception, not as a
                // COMException.
                InicializaServer();                
                valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (valor == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return valor;
                }
            }
            catch (TimeoutException)
            {
                // Timeouts take the same reconnect-and-retry-once path as channel errors here.
                InicializaServer();                
                valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (valor == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return valor;
                }
            }
            catch (Exception Ex)
            {
                // The type name and message are joined with no separator, for example
                // "System.InvalidCastExceptionSpecified cast is not valid."
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        /// <summary>
        /// Normalises the arguments because the contract takes Params as object[]: DBNull becomes
        /// {""}, a scalar 5 becomes {5}, and an existing array is passed through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object tempvalor;
            if (CommandText == null)
            {
                // A null CommandText is sent as an empty string.
                CommandText = "";
            }
            if (Params is System.DBNull)
            {
                // Replacing DBNull with "" makes the branch below wrap it into the one-element
                // array {""}.
                Params = "";
            }
            object[] pa;
            if (Params is object[] && !(Params is System.DBNull))
            {
                pa = (object[])Params;
            }
            else
            {
                pa = new object[1];
                pa[0] = Params;
            }
            try
            {
                tempvalor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pa, ref OwnerData);
                // Params is reset to "" after the call, so values the service hands back through
                // pa are not returned to the caller.
                Params = "";
                return tempvalor;
            }
            catch (FaultException Fe)
            {                
                throw new COMException(Fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();               
                // The retry sends the same pa array that the failed attempt used.
                tempvalor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pa, ref OwnerData);
                Params = "";
                return tempvalor;
            }
            catch (TimeoutException)
            {
                InicializaServer();                
                tempvalor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pa, ref OwnerData);
                Params = "";
                return tempvalor;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }



        /// <summary>
        /// The cast below runs outside the try, so a Data value that is neither DBNull nor object[]
        /// throws InvalidCastException directly to the caller.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] tempData;
            if (!(Data is System.DBNull))
            {
                tempData = (object[])Data;
            }
            else
            {
                tempData = new object[1];
                tempData[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, tempData);
            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();                
                return com.AS_DataRequest(ProviderName, tempData);                
            }
            catch (TimeoutException TE)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried; only
                // the type name and Message are reported.
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Plain forward; reconnects and retries once only on a channel error.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();                
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        /// <summary>
        /// OwnerData passes by reference through the proxy, so the caller sees any value the
        /// service returns in it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);                
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_GetParams: one retry after a CommunicationException, a
        /// COMException for everything else.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row,
            int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);                
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        /// <summary>
        /// No retry on any failure; a channel error surfaces with its own message rather than
        /// Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException Ce)
            {
                throw new COMException(Ce.Message);               
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// The input is stored before the cast, so InicializaServer replays it even when this login
        /// fails. A non-array input fails the cast inside the try and reaches the catch-all as a
        /// COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] parametros = (object[])p_data_in;
                object[] parametrosOut;

                int resultado = com.ProgramLogin(parametros, out parametrosOut, out p_txtError);
                p_data_out = parametrosOut;

                return resultado;
            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException Ce)
            {
                // p_data_out is set to the integer 0, not an array, so callers must check the
                // result before reading it.
                p_data_out = 0;
                p_txtError = Ce.Message;
                return 0;
            }
            catch (TimeoutException TE)
            {                
                p_data_out = 0;
                p_txtError = TE.Message;
                return 0;
            }
            catch (Exception Ex)
            {                
                throw new COMException(Ex.Message);
            }
            
        }


        /// <summary>
        /// DBNull input is sent as {""}; any other non-array input fails the cast, which runs
        /// before the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDat;
            if (pDataIN is System.DBNull)
            {
                pDat = new object[1];
                pDat[0] = "";
            }
            else
            {
                pDat = (object[])pDataIN;
            }
            try
            {
                object[] pDat2;
                int resultado = com.Generic(pDat, out pDat2);
                pDataOUT = pDat2;
                return resultado;
            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException Ce)
            {
                // Channel and timeout failures are not retried here; both report the type name
                // followed by Message.
                throw new COMException(Ce.GetType().FullName + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        /// <summary>
        /// The messages from this method on separate the type name from the text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();                
            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException Ce)
            {
                throw new COMException(Ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }



        /// <summary>
        /// Forwards the program code with no reconnect on any failure.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);                

            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException Ce)
            {
                throw new COMException(Ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }


        /// <summary>
        /// The cast sits inside the try, so a non-array pArrPrograma is reported through the
        /// catch-all with its type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {                
                object[] datain = (object[])pArrPrograma;
                object[] dataout;

                com.BuscarPathProgramaArreglo(datain, pStParams,  pStTipUsua,  pStCodUsua, out dataout);
                pDataOUT = dataout;


            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException Ce)
            {
                throw new COMException(Ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; there is no retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pDat = (object[])pDataIN;
                return com.GenerarRMT(pDat);
            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException Ce)
            {
                throw new COMException(Ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
           
        }

        /// <summary>
        /// Same cast and error handling as GenerarRMT, with no return value.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDat = (object[])pDataIN;
                com.AsignaEmpresa(pDat);                

            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException Ce)
            {
                throw new COMException(Ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// Retried once after either a channel error or a timeout, like AS_ApplyUpdates.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDat = (object[])pDataIN;
                object[] pDat2;
                int resultado = com.EjecutarSQL(pDat, out pDat2, out pStError);
                pDataOUT = pDat2;
                return resultado;

            }
            catch (FaultException F)
            {
                throw new COMException(F.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the variables declared in the try block are out
                // of scope in the catch.
                object[] pDat = (object[])pDataIN;
                object[] pDat2;
                int resultado = com.EjecutarSQL(pDat, out pDat2, out pStError);
                pDataOUT = pDat2;
                return resultado;                
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pDat = (object[])pDataIN;
                object[] pDat2;
                int resultado = com.EjecutarSQL(pDat, out pDat2, out pStError);
                pDataOUT = pDat2;
                return resultado;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// Cuando falla el canal de comunicación, ya sea por una inactividad o porque el servidor no está funcionando 
        /// se vuelve a inicializar el canal verficando el estado del servidor.
        /// </summary>
        private void InicializaServer()
        {           
            // The channel is replaced first so that the login runs over the new session, which the
            // contract requires.
            Set_Appserver(g_host, g_port);
            // ProgramLogin catches channel and timeout errors itself and returns 0, so only a
            // result of 1 from the service leads to the throw.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }                    
        }


        public void Set_Appserver(string host, string port)
        {

            // Stored before the channel is built, so a later InicializaServer reuses these values.
            g_host = host;
            g_port = port;

            // Replaces the channel each time it is called. The previous channel is aborted, not
            // closed, since after a failure it may be faulted or its session already gone.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The new proxy comes from a ServiceWrapper built from the given host and port.
            com = new ServiceWrapper<IKAcPecomWCF>(host, port).Channel;

        }
        private void OnChannelFaulted(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// A faulted WCF channel cannot be closed cleanly, because Close would throw, so it is
        /// aborted; any other state is closed normally.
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


    }
}
