/*
 * Declares the COM-visible interface for the login, utility and SQL methods that KNmIstop passes
 * to the service. The AS_ provider methods are not listed here.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

/*EXPOSICION DE LA INTERFAZ DESDE LA CLASE HACIA LAS DEMAS ENTIDADES QUE LO USEN*/
namespace KNmIstopBD
{
    [Guid("6ADD373B-D72A-4DEE-98BE-A350A00C0C8E")]
    [ComVisible(true)]
    public interface IKNmIstop
    {
        void Set_Appserver(string server, string service);
        /// <summary>
        /// Returns the service's login result; InicializaServer treats a result of 1 as failure.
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
}
