/*
 * KNmAntig exposes the Midas.IAppServer provider calls and the IKNmAntig operations to COM
 * clients, and forwards each one to a WCF channel held in com. Each method reshapes COM arguments
 * such as DBNull or single values into the object arrays the contract expects, calls the channel,
 * and converts service exceptions into COMException. Set_Appserver must run first to create the
 * channel. ProgramLogin should run before any call that can retry, because InicializaServer
 * rebuilds the channel from the saved Set_Appserver values and replays the saved login input.
 * Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KNmAntigBD.ServiceReference;


namespace KNmAntigBD
{

    [ComVisible(true), Guid("2E17F2E0-6FA9-43B7-A6D4-8813C51B61AA"), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmAntigBD.KNmAntig")]
    public class KNmAntig : IKNmAntig, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy to the remote service, cast to IClientChannel whenever it is aborted or
        /// closed. It is null until Set_Appserver runs, so an earlier call throws
        /// NullReferenceException, which the general catch turns into a COMException.
        /// </summary>
        private ServiceReference.IKNmAntigWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, kept so InicializaServer can log the rebuilt channel
        /// in again. It is null until ProgramLogin has been called.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// These two fields receive the outputs of the login that InicializaServer replays.
        /// g_Txterror becomes the message of the COMException thrown when that login returns 1.
        /// </summary>
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two values last passed to Set_Appserver, reused by InicializaServer to build a fresh
        /// channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Fixed Spanish notice asking the user to sign in again after inactivity. Several methods
        /// send it in place of the exception's own text when the connection fails or times out.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Reconnects after a lost connection by building a new channel from the saved values and
        /// then sending the saved login input again. The contract uses SessionMode.Required, so the
        /// fresh channel opens a new session, and the login is repeated on it before the caller
        /// retries. A return code of 1 throws the login error as a COMException, so the caller's
        /// retry never runs.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Both values are stored before the channel is built so that a later InicializaServer can
        /// rebuild the same connection. Calling this again replaces the channel, and any session on
        /// the old one is gone until ProgramLogin runs again.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB;
            // The previous channel is aborted before it is replaced, so that its connection is released.
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            com = new KactusDiscovery.ServiceWrapper<KNmAntigBD.ServiceReference.IKNmAntigWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// FaultException carries the service's own error text. CommunicationException and
        /// TimeoutException cause one reconnect through InicializaServer and a single retry.
        /// Anything else becomes a COMException prefixed with the exception's type name. An
        /// exception thrown by the retry is not converted and reaches the caller as is.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            Object wrk;
            try
            {
                wrk = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, which COM interop passes as a VT_NULL
                // variant rather than an empty one. Both retry paths apply the same rule.
                if (wrk == null)
                {
                    return System.DBNull.Value;
                }
                return wrk;
            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                wrk = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (wrk == null)
                {
                    return System.DBNull.Value;
                }
                return wrk;
            }
            catch (System.TimeoutException Ex)
            {
                InicializaServer();
                wrk = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (wrk == null)
                {
                    return System.DBNull.Value;
                }
                return wrk;
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other provider calls, Params is reshaped into the object[] the contract
        /// requires, and a null CommandText is sent as an empty string.
        /// </summary>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull is first turned into "" so that the next step wraps it. Params = DBNull ends
            // up as { "" }, a scalar such as 5 as { 5 }, and an existing array is passed
            // unchanged.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] VarParams;
            if (Params is object[] && !(Params is System.DBNull))
            {
                VarParams = (object[])Params;
            }
            else
            {
                VarParams = new object[1]
                {
                Params
                };
            }
            Object wrk;
            try
            {
                wrk = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref VarParams, ref OwnerData);
                // On success the caller's Params is overwritten with "", so values the service
                // wrote into VarParams are not handed back.
                Params = "";
                return wrk;
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                // The retry reuses the VarParams array built before the first attempt.
                InicializaServer();
                wrk = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref VarParams, ref OwnerData);
                Params = "";
                return wrk;
            }
            catch (System.TimeoutException Ex)
            {
                InicializaServer();
                wrk = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref VarParams, ref OwnerData);
                Params = "";
                return wrk;
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. Any other value fails the cast before the try block,
        /// so the InvalidCastException reaches the caller without becoming a COMException. DBNull
        /// is sent as { "" }. Only a lost connection is retried; a timeout is reported with the
        /// inactivity notice.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            object[] VarData;
            if (!(Data is System.DBNull))
            {
                VarData = (object[])Data;
            }
            else
            {
                VarData = new object[1] { "" };
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, VarData);
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, VarData);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Retries once through InicializaServer after a lost connection. A timeout gives a
        /// COMException whose text is the type name followed directly by the inactivity notice.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        /// <summary>
        /// Same handling as AS_GetProviderNames, with OwnerData passed by reference in both
        /// directions.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {

                return this.com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        /// <summary>
        /// Same handling as AS_GetProviderNames; Row is passed through without reshaping.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {

                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        /// <summary>
        /// Nothing here reconnects. A lost connection is reported with its own exception text, a
        /// timeout with the inactivity notice, and the command is not sent a second time.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {

            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }



        /// <summary>
        /// Passes the service's return code through, and InicializaServer treats 1 as a failed
        /// login. The input is saved in g_data_in before the cast, so even a call that then fails
        /// replaces the input that is replayed later.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Any other value makes the cast throw
                // InvalidCastException, which the general catch reports as a COMException carrying
                // only its message.
                object[] p_aDataIN = (object[])p_data_in;
                object[] VarData;
                int i = this.com.ProgramLogin(p_aDataIN, out VarData, out p_txtError);
                p_data_out = VarData;
                return i;
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                // Connection failures and timeouts come back as return code 1 with the error text,
                // not as an exception, so InicializaServer treats them as a failed login.
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (System.TimeoutException Ex)
            {
                // As in the communication case, p_data_out becomes the boxed integer 0 rather than
                // an array.
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.Message);
            }


        }

        /// <summary>
        /// DBNull input is sent as { "" }. Any other non-array value fails the cast outside the try
        /// block and reaches the caller as InvalidCastException. Connection failures and timeouts
        /// are not retried, and both report the inactivity notice.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] p_aDataIN;
            if (pDataIN is System.DBNull)
            {
                p_aDataIN = new object[1];
                p_aDataIN[0] = "";
            }
            else
            {
                p_aDataIN = (object[])pDataIN;
            }

            try
            {
                object[] VarData;
                int i = this.com.Generic(p_aDataIN, out VarData);
                pDataOUT = VarData;
                return i;
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }




        /// <summary>
        /// Connection and timeout failures are reported as the exception type name, two spaces and
        /// the inactivity notice, with no reconnect. ActualizarSalidas, BuscarPathProgramaArreglo,
        /// GenerarRMT and AsignaEmpresa use the same message layout.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }

            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

        public void BuscarPathProgramaArreglo(System.Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out System.Object pDataOUT)
        {
            try
            {
                object[] VarData;
                // This cast is inside the try block, so a non-array argument becomes a
                // COMException carrying the InvalidCastException type name and message.
                object[] p_aDataIN = (object[])pArrPrograma;
                this.com.BuscarPathProgramaArreglo(p_aDataIN, pStParams, pStTipUsua, pStCodUsua, out VarData);
                pDataOUT = VarData;
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

        public int GenerarRMT(System.Object pDataIN)
        {
            try
            {
                object[] p_aDataIN = (object[])pDataIN;
                return this.com.GenerarRMT(p_aDataIN);
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

        public void AsignaEmpresa(System.Object pDataIN)
        {
            try
            {
                object[] p_aDataIN = (object[])pDataIN;
                this.com.AsignaEmpresa(p_aDataIN);

            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

        /// <summary>
        /// Retries after both connection failures and timeouts, casting pDataIN again inside each
        /// catch block. The service's return code and error text are passed through unchanged.
        /// </summary>
        public int EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_aDataIN = (object[])pDataIN;
                object[] VarData;
                int i = this.com.EjecutarSQL(p_aDataIN, out VarData, out pStError);
                pDataOUT = VarData;
                return i;
            }
            catch (System.ServiceModel.FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                InicializaServer();
                object[] p_aDataIN = (object[])pDataIN;
                object[] VarData;
                int i = this.com.EjecutarSQL(p_aDataIN, out VarData, out pStError);
                pDataOUT = VarData;
                return i;
            }
            catch (System.TimeoutException Ex)
            {
                InicializaServer();
                object[] p_aDataIN = (object[])pDataIN;
                object[] VarData;
                int i = this.com.EjecutarSQL(p_aDataIN, out VarData, out pStError);
                pDataOUT = VarData;
                return i;
            }
            catch (System.Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted straight away, because WCF does not allow Close on a
        /// channel in the Faulted state. Otherwise Close is tried first for an orderly shutdown.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {

                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    try
                    {
                        ((System.ServiceModel.IClientChannel)com).Close();
                    }
                    catch (System.Exception Ex)
                    {
                        // Close throws when the server can't be reached; Abort still releases the channel.
                        ((System.ServiceModel.IClientChannel)com).Abort();
                    }
                }
            }
        }
    }
}
