/*
 * Declares the COM-visible contract, fixed by its Guid, for the non-provider operations that
 * KNmAntig implements. Arguments are typed as Object so COM clients can pass variants such as
 * arrays or DBNull, and KNmAntig reshapes them into the object arrays the WCF contract uses.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmAntigBD
{
    [ComVisible(true), Guid("6D8D5EC6-919B-4AE0-8622-51C4D98E22C4")]
    public interface IKNmAntig
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(Object p_data_in, out System.Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out System.Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out System.Object pDataOUT);
        int GenerarRMT(System.Object pDataIN);
        void AsignaEmpresa(System.Object pDataIN);
        int EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT, out string pStError);
    }
}
