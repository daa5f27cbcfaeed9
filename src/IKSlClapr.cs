/*
 * Declares the COM-visible contract that COM clients call. It covers channel setup, login and
 * service calls that pass loosely typed object values, which the implementing class forwards to
 * the WCF service.
 */
using System;
using KSlClaprBD.ServiceReference;

namespace KSlClaprBD
{
    using System.Runtime.InteropServices;
    [ComVisible(true)]
    [Guid("A3F7977D-1DDA-4FFC-AE31-277F1352D57F")]
    public interface IKSlClapr
    {
        /// <summary>
        /// Must come before every other member, because the implementation builds its service
        /// channel here.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
