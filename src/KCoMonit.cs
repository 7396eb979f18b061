/*
 * Bridges COM callers to a WCF service channel typed by IKCoMonitWCF, serving both the IKCoMonit
 * calls and the IAppServer provider calls by forwarding each one to the channel held in com.
 * Set_Appserver must run first to build that channel, and ProgramLogin should follow, because its
 * input is kept and replayed whenever InicializaServer rebuilds the channel. On a
 * CommunicationException the provider calls and EjecutarSQL reconnect that way and repeat the
 * request once, while the other calls only report the failure. Most failures reach the caller as
 * COMException: service faults with their own text, others with the exception type name prefixed.
 * Dispose ends the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using KactusDiscovery;
using KCoMonitBD.ServiceReference;
using Midas;


namespace KCoMonitBD {
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can also reach the IAppServer
    /// members through the class itself and not only through IKCoMonit.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8C466F3F-340D-46A4-B747-403AF16DEBEB")]
    [ProgId("KCoMonitBD.KCoMonit")]
    public class KCoMonit : IKCoMonit, IAppServer, IDisposable {


		/// <summary>
		/// Current service channel, replaced by each Set_Appserver call. It stays null until then,
		/// so a remote call made earlier fails with NullReferenceException inside its try and comes
		/// back through the general catch as a COMException.
		/// </summary>
		private IKCoMonitWCF com;
        /// <summary>
        /// Inactivity text asking the user to log in again. It is appended to the exception type
        /// name on timeouts and, in several methods, on communication failures.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		/// <summary>
		/// Last input given to ProgramLogin, replayed by InicializaServer on every reconnect.
		/// </summary>
		private object  g_data_in;
		/// <summary>
		/// These two receive the output of the replayed login; the error text becomes the message
		/// of the COMException when that login fails.
		/// </summary>
		private Object g_data_out;
		private String g_Txterror;
		private String g_host;
		private String g_port;
      
        public KCoMonit()
        {
		}

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then logs in again with the stored
        /// input. Both earlier calls must have happened, or the rebuilt channel is unusable. When a
        /// method calls this inside a catch block, any exception raised here or by the repeated
        /// request escapes that method unconverted.
        /// </summary>
        private void InicializaServer() {
            Set_Appserver(g_host, g_port);

		    // Only a return of 1 counts as failure here; any other value is taken as a successful
		    // login.
		    if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        
        }



        #region IAppServer Members

        /// <summary>
        /// A failed connection causes one reconnect and one retry. A failure in the retry is not
        /// caught, so it reaches the COM caller as the raw exception. A timeout reconnects but does
        /// not retry, because the updates may already have been applied on the server.
        /// </summary>
        public object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors,
            out int ErrorCount, ref object OwnerData)
        {

            // FaultException derives from CommunicationException, so its catch must come first.
            // Otherwise an error reported by the service would be treated as a dropped connection
            // and the updates would be sent again.
            try
            {
                object tempVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is handed to COM as DBNull.Value.
                if (tempVal == null)
                    return System.DBNull.Value;
                return tempVal;

            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object tempVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (tempVal == null)
                    return System.DBNull.Value;
                return tempVal;
            }
            catch (TimeoutException tex)
            {

                InicializaServer();
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception expException)
            {
                // The type name and message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the cast error text.
                throw new COMException(expException.GetType().FullName + expException.Message);
            }
        }

        public object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options,
        String CommandText, ref object Params, ref object OwnerData) {
            // Inputs are normalised before the try. A null CommandText becomes "", and Params
            // always reaches the service as an array.
            if (CommandText == null)
				CommandText = "";
			if (Params is System.DBNull)
				Params = "";
			object[] arParams;
			// Traced: DBNull becomes "" and is then wrapped as [""]; an object[] {1, 2} is passed
			// as it is; a scalar 5 is wrapped as [5].
			if (Params is Object[] && !(Params is System.DBNull))
				arParams = (Object[]) Params;
			else {
				arParams = new Object[1];
				arParams[0] = Params;
			}

			try {

                object Valor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arParams, ref OwnerData);
                // After a successful call the caller's Params is set to "", and whatever the
                // service wrote back into arParams is not returned.
                Params = "";
                return Valor;
			}
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object Valor = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arParams, ref OwnerData);
                Params = "";
                return Valor;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and repeats the read,
                // with the same single attempt.
                InicializaServer();
                object Valor = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref arParams, ref OwnerData);
                Params = "";
                return Valor;
            }
			catch (Exception expException) {
				throw new COMException(expException.GetType().FullName + expException.Message);
                }
            }

        
        public object AS_DataRequest(String ProviderName, object Data) {
			object[] arParams;
            // Data must be DBNull or an object array. The cast runs before the try, so any other
            // value throws InvalidCastException straight to the caller and is not wrapped.
            if (!(Data is System.DBNull))
                arParams = (Object[])Data;
			else {
				arParams = new Object[1];
				arParams[0] = "";
			}
			try {
				return com.AS_DataRequest(ProviderName, arParams);
			}
			catch (FaultException fe) {
				throw new COMException(fe.Message);
                }
			catch (CommunicationException) {
                InicializaServer();
				return com.AS_DataRequest(ProviderName, arParams);
			}
			catch (TimeoutException tex) {
				// A timeout does not reconnect here, so the next call reuses the same channel.
				throw new COMException(tex.GetType().FullName + Message);
            }
			catch (Exception expException) {
				throw new COMException(expException.GetType().FullName + expException.Message);
                }
            }

        public object AS_GetProviderNames() {
			try {
				return com.AS_GetProviderNames();
			}
			catch (FaultException fe) {
				throw new COMException(fe.Message);
                }
			catch (CommunicationException) {
                InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException tex) {
                throw new COMException(tex.GetType().FullName + Message);
            }
			catch (Exception expException) {
				throw new COMException(expException.GetType().FullName + expException.Message);
                }

			}

        public object AS_GetParams(String ProviderName, ref object OwnerData) {
			try {
                return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException fe) {
				throw new COMException(fe.Message);
                }
			catch (CommunicationException) {
                InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException tex) {
                throw new COMException(tex.GetType().FullName + Message);
            }
			catch (Exception expException) {
				throw new COMException(expException.GetType().FullName + expException.Message);
                }
            }


        public object AS_RowRequest(String ProviderName, Object Row, int RequestType,ref object OwnerData) {
			try {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException fe) {
				throw new COMException(fe.Message);
                }
			catch (CommunicationException) {
                InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException tex) {
                throw new COMException(tex.GetType().FullName + Message);
            }
			catch (Exception expException) {
				throw new COMException(expException.GetType().FullName + expException.Message);
                }
              
		}

        /// <summary>
        /// No failure here triggers a reconnect; a communication failure is reported with its own
        /// message rather than the inactivity text.
        /// </summary>
        public void AS_Execute(String ProviderName,
        String CommandText, ref object Params, ref object OwnerData) {
			try {
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException fe) {
				throw new COMException(fe.Message);
			}
			catch (CommunicationException ce) {
				throw new COMException(ce.Message);
            }
			catch (TimeoutException tex) {
                throw new COMException(tex.GetType().FullName + Message);
            }
			catch (Exception expException) {
				throw new COMException(expException.GetType().FullName + expException.Message);
			}
		}

        #endregion

		#region Implementación de la interfaz

		/// <summary>
		/// Each call replaces the channel and aborts the channel it replaces. The values are kept so
		/// that a later reconnect reaches the same server.
		/// </summary>
		public void Set_Appserver(string host, string port)
        {
			 g_host = host;
			 g_port = port;

             // The new channel is built before the old one is aborted. If the wrapper constructor
             // throws, com keeps the previous channel even though g_host and g_port already hold
             // the new values.
             ServiceWrapper<IKCoMonitWCF> caller = new ServiceWrapper<IKCoMonitWCF>(host, port);
			if (com != null)
				((IClientChannel)com).Abort();
			com = caller.Channel;
		}

        public Int32 ProgramLogin ( Object p_data_in , out Object p_data_out , out String p_txtError )
        {

            try
            {
                // Stored before the cast and the remote call, so even a login that fails replaces
                // the data later reconnects replay.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException inside the try. The general catch
                // reports it with only its message, without the type name the other methods
                // prefix.
                Object[] arTemp = (Object[])p_data_in;
                Object[] arOut;
                Int32 iRetorno = com.ProgramLogin(arTemp, out arOut, out p_txtError);
                p_data_out = arOut;
                return iRetorno;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
               // Communication and timeout failures return 1 and the error text without throwing,
               // so InicializaServer stops a reconnect whose login cannot reach the server.
               p_data_out = 0;
               p_txtError = cex.Message;
               return 1;
             }
            catch (TimeoutException tex)
            {
               p_data_out = 0;
               p_txtError = tex.Message;
               return 1;
         
            }
            catch (Exception expException)
            {
                throw new COMException(expException.Message);
            }
        }

        public Int32 Generic ( Object pDataIN , out Object pDataOUT )
        {
            Object[] arTemp;

            // DBNull is sent as [""]. The cast sits outside the try, so input that is not an array
            // throws InvalidCastException directly to the caller.
            if (pDataIN is System.DBNull)
            {
                arTemp = new Object[1];
                arTemp[0] = "";
            }
            else
            {
                arTemp = (Object[])pDataIN;
            }

            try
            {
              Object[] arOut;
              Int32 iRetorno = com.Generic(arTemp, out arOut);
              pDataOUT = arOut;
              return iRetorno;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                // No reconnect is attempted here, so the failed channel stays in place for later
                // calls.
                throw new COMException(cex.GetType().FullName + Message);
                
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception expException)
            {
                throw new COMException(expException.GetType().FullName + expException.Message);
            }
        }

        /// <summary>
        /// This and the following service calls do not reconnect, and they join the type name and
        /// text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception expException)
            {
                throw new COMException(expException.GetType().FullName + "  " + expException.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {

            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception expException)
            {
                throw new COMException(expException.GetType().FullName + "  " + expException.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so input that is not an array comes back as a
                // COMException naming InvalidCastException.
                Object[] arTemp = (Object[])pArrPrograma;
                Object[] arOut;
               
                com.BuscarPathProgramaArreglo(arTemp,pStParams,pStTipUsua,pStCodUsua, out arOut);
                pDataOUT = arOut;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception expException)
            {
                throw new COMException(expException.GetType().FullName + "  " + expException.Message);
            }
        }

        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] arTemp = (Object[])pDataIN;
                return com.GenerarRMT(arTemp);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception expException)
            {
                throw new COMException(expException.GetType().FullName + "  " + expException.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                Object[] arTemp = (Object[])pDataIN;
                com.AsignaEmpresa(arTemp);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception expException)
            {
                throw new COMException(expException.GetType().FullName + "  " + expException.Message);
            }
        }

        /// <summary>
        /// A failed connection reconnects and retries once, as AS_ApplyUpdates does. A timeout
        /// reconnects but does not retry, because the statement may already have run on the server.
        /// </summary>
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {

            try
            {
                Object[] arTemp = (Object[])pDataIN;
                Object[] arOut;
                Int32 iRetorno = com.EjecutarSQL(arTemp, out arOut, out pStError);
                pDataOUT = arOut;
                return iRetorno;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because arTemp, declared in the try block, is out of scope
                // in the catch.
                Object[] arTemp = (Object[])pDataIN;
                Object[] arOut;
                Int32 iRetorno = com.EjecutarSQL(arTemp, out arOut, out pStError);
                pDataOUT = arOut;
                return iRetorno;

            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception expException)
            {
                throw new COMException(expException.GetType().FullName + "  " + expException.Message);
            }
        }


        #endregion

		private void OnChannelFaulted (object sender, EventArgs e) {

		}

		#region Dispose
		/// <summary>
		/// A faulted WCF channel is aborted because Close on a faulted channel throws. Any other
		/// state is closed normally, and com is left pointing at the ended channel.
		/// </summary>
		public void Dispose()
		{
			if (com != null)
				if (((IClientChannel)com).State == CommunicationState.Faulted)
				{
					((IClientChannel)com).Abort();
				} else {
					((IClientChannel)com).Close();
				}
			}
		#endregion

	}
}
