/*
 * Declares the COM-visible contract, under a fixed GUID, for an app-server session: pointing it at
 * a host and port, logging in, and generic, SQL, server-date, output, path and company requests
 * passed as variant arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KCoMonitBD
{
    [ComVisible(true)]
    [Guid("68E39DCD-4F3F-4229-99E0-96A2CEF34E66")]
	public interface IKCoMonit
	{
		void Set_Appserver(string host, string port);
		Int32 ProgramLogin ( Object p_data_in , out Object p_data_out , out String p_txtError );
		Int32 Generic ( Object pDataIN , out Object pDataOUT );
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(String pStCodProg);
		void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
		Int32 GenerarRMT(Object pDataIN);
		void AsignaEmpresa(Object pDataIN);
		Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
	}
}
