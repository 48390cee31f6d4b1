/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KEd3coem implements. It
 * covers setting the service address, login, and service calls whose object parameters carry
 * arrays or DBNull from COM callers.
 */
using System;
using System.Runtime.InteropServices;

namespace KEd3coemBD
{
    [Guid("E80C3D8D-04EC-4CEF-BEC1-228978206CEC")]
    [ComVisible(true)]
    public interface IKEd3coem
    {
        void Set_Appserver(String valueA, String valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
