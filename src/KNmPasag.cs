/*
 * Lets COM clients call a remote WCF service through the IAppServer and business methods, and each
 * method forwards to the channel held in com. Arguments arrive as COM objects and are cast or
 * wrapped into object[] where the contract needs arrays; several methods turn DBNull into a
 * one-element array holding an empty string. Service faults and other errors come back as
 * COMException. On a communication error or timeout, some methods rebuild the channel and replay
 * the login through InicializaServer, then retry once. That replay needs Set_Appserver and a
 * ProgramLogin to have run first, because their saved arguments are what gets replayed.
 */
using System;

using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmPasagBD
{
    /// <summary>
    /// AutoDual also exposes the class's own public members to COM through a generated dual class
    /// interface, alongside IKNmPasag and IAppServer.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]  
    [Guid("F5000962-40E1-4C01-8B95-3479E7D08938")]
    [ProgId("KNmPasagBD.KNmPasag")]
    public class KNmPasag :IKNmPasag, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Null until Set_Appserver runs, so any call before that fails inside its try and reaches
        /// the caller as a COMException; each reconnect replaces it.
        /// </summary>
        private ServiceReference.IAppServerContract com;
        /// <summary>
        /// Used in place of the exception's own message when a communication error or timeout is
        /// reported rather than retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input saved by each ProgramLogin call; InicializaServer replays it to log in again
        /// after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These receive the outputs of that replayed login; only g_Txterror is read, as the error
        /// text when the replay returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Server and port saved by Set_Appserver, which InicializaServer uses to rebuild the
        /// channel.
        /// </summary>
        string g_servidor;
        string g_puerto;

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
            out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result becomes DBNull.Value, so the COM caller receives a Null variant.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }

            catch (FaultException e)
            {
                // This catch must come before CommunicationException, from which FaultException
                // derives, so that a fault sent by the service is reported instead of causing a
                // reconnect.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once. The retry is outside any try, so a second failure
                // reaches the caller as the raw WCF exception, and InicializaServer itself throws
                // if the replayed login returns 1.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (Exception ex)
            {
                // The type name is joined to the message with no separator, for example
                // System.InvalidCastException followed directly by its message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
            string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // Params is turned into an array for the contract. DBNull becomes "" and then {""}, an
            // object[] passes through, and any other value, null included, is wrapped, so 5
            // becomes {5}.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] EnvPa;
            
            if (Params is object[] && !(Params is DBNull))
            {
                EnvPa = (object[])Params;
            }

            else
            {
                EnvPa = new object[1];
                EnvPa[0] = Params;
            }

            try
            {
                object result;
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref EnvPa, ref OwnerData);
                // The caller's Params is reset to an empty string, and whatever the service
                // returns through EnvPa is not handed back.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as AS_ApplyUpdates, reusing the EnvPa already
                // built.
                InicializaServer();
                object result;
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref EnvPa, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result;
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref EnvPa, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] FeIn;
            
            // Data must be DBNull, which becomes {""}, or an object[]. The cast runs before the
            // try, so any other type throws InvalidCastException without the COMException
            // wrapping.
            if (!(Data is DBNull))
            {
                FeIn = (object[])Data;
            }
            else
            {
                FeIn = new object[1];
                FeIn[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, FeIn);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Only communication errors are retried here; a timeout is reported with Message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, FeIn);
            }
            catch(TimeoutException e2)
            {
                throw new COMException(e2.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
                
        }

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
            catch (TimeoutException e3)
            {
                throw new COMException(e3.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
            catch (TimeoutException e3)
            {
                throw new COMException(e3.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
            catch (TimeoutException e3)
            {
                throw new COMException(e3.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            
            // Unlike the other AS_ methods, no error here triggers a reconnect, and communication
            // errors pass their own message through.
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            } 
            catch(FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e2)
            {
                throw new COMException(e2.Message);
            }
            catch (TimeoutException e3)
            {
                throw new COMException(e3.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        
        public int  ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                
                // Stored before the call, so InicializaServer can replay this same login after a
                // reconnect even if this attempt fails.
                g_data_in = p_data_in;
                object[] data_out;
                // The cast sits inside the try, so input that is not an object[] comes back as a
                // COMException with the cast's message.
                int result = com.ProgramLogin((object[])p_data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e2)
            {
                // Communication errors and timeouts are not thrown. The method returns 0, sets
                // p_data_out to 0 and puts the exception text in p_txtError, so InicializaServer,
                // which throws only on a return of 1, does not throw for these cases.
                p_data_out = 0;
                p_txtError = e2.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this message leaves out the exception type name.
                throw new COMException(ex.Message);
            }
        }


        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] xEnvIN;
            
            // DBNull becomes {""}. Any other value is cast inside the try, so an argument that is
            // not an array surfaces as a COMException.
            if (pDataIN is DBNull)
            {
                xEnvIN = new object[1];
                xEnvIN[0] = "";
            }
            else
            {
                xEnvIN = (object[])pDataIN;
            }

            try
            {
                object[] RDataOut;
                int result = com.Generic(xEnvIN, out RDataOut);
                pDataOUT = RDataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e2)
            {
                // No retry here: communication errors and timeouts both report the type name
                // followed by Message.
                throw new COMException(e2.GetType().FullName + Message);
            }
            catch (TimeoutException e3)
            {
                throw new COMException(e3.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
             
        #region Métodos de instancia de clase(BUSINESS OBJECT)
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch(CommunicationException b)
            {
                // The business methods in this region, apart from EjecutarSQL, do not retry, and
                // their messages put two spaces between the type name and the text.
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (Exception b)
            {
                throw new COMException(b.GetType().FullName + "  " + b.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (CommunicationException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (Exception b)
            {
                throw new COMException(b.GetType().FullName + "  " + b.Message);
            }
        }

       

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
                                string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT2;
                // pArrPrograma must be an object[]; the output array from the service is handed
                // back through pDataOUT.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua,
                    pStCodUsua, out pDataOUT2);
                pDataOUT = pDataOUT2;
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (CommunicationException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (Exception b)
            {
                throw new COMException(b.GetType().FullName + "  " + b.Message);
            }
        }

       

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (CommunicationException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (Exception b)
            {
                throw new COMException(b.GetType().FullName + "  " + b.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (CommunicationException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (Exception b)
            {
                throw new COMException(b.GetType().FullName + "  " + b.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] SDataOUT;
                // Unlike the other business methods, EjecutarSQL reconnects and retries once on a
                // communication error or timeout.
                int result = com.EjecutarSQL((object[])pDataIN, out SDataOUT, out pStError);
                pDataOUT = SDataOUT;
                return result;
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] sDataOut;
                // The retry casts pDataIN again and, being outside any try, lets a second failure
                // escape as the raw WCF exception.
                int result = com.EjecutarSQL((object[])pDataIN, out sDataOut, out pStError);
                pDataOUT = sDataOut;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] sDataOut;
                int result = com.EjecutarSQL((object[])pDataIN, out sDataOut, out pStError);
                pDataOUT = sDataOut;
                return result;
            }
            catch (Exception b)
            {
                throw new COMException(b.GetType().FullName + "  " + b.Message);
            }
        }
        #endregion

        #region Métodos privados
        /// <summary>
        /// Reconnects and logs in again using state from the last Set_Appserver and ProgramLogin
        /// calls; every retry path runs it before repeating its service call.
        /// </summary>
        private void InicializaServer()
        {
            // The channel is rebuilt first so that the replayed login below goes over the new
            // channel.
            Set_Appserver(g_servidor, g_puerto);
            // Here ProgramLogin saves g_data_in again and returns 0 instead of throwing on a
            // communication error or timeout, so only a return of 1 stops the retry, with the
            // server's error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #endregion

        /// <summary>
        /// Arguments are stored first so that reconnects reuse them. Each call replaces com with a
        /// new channel, and the previous channel is released as Dispose does.
        /// </summary>
        public void Set_Appserver(string servidor,string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // The wrapper is built before the old channel is released, so if construction throws,
            // com still holds the previous channel.
            var client = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerContract>(servidor,puerto);
            Dispose();
            com = client.Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Releases the current channel but leaves com pointing to it; Set_Appserver depends on
        /// this by calling it just before assigning the new channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // com must be a WCF channel proxy, because it is cast to IClientChannel to manage
                // its lifetime.
                IClientChannel channel = (IClientChannel)com;
                // A faulted channel cannot be closed gracefully, so it is aborted; otherwise Close
                // lets the session end normally.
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
    }
}
