/*
 * Declares the application calls that COM clients reach apart from the provider methods.
 * Set_Appserver must come first, because it creates the channel, and the ProgramLogin payload is
 * the one that reconnects replay.
 */
using System;

namespace ClientBridge
{
    [System.Runtime.InteropServices.Guid("2C4376C6-425A-4911-84F9-7FC2597F709E")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IAppServerBridge
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

}
