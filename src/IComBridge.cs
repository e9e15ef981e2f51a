/*
 * Declares the COM contract, fixed by its Guid, for the bridge's own calls: picking the app
 * server, logging in, and forwarding generic requests, server date, program paths, company
 * assignment and SQL. KactusComBridge implements it over a service channel.
 */
using System.Runtime.InteropServices;
using System;

namespace KactusBridge
{
    [ComVisible(true), Guid("88644FC9-6F76-4067-96E5-B4E4C2127968")]
    public interface IComBridge
    {

        #region IComBridge Members

        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);
        
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        #endregion
    }

}
