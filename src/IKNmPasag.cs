/*
 * Declares the COM-visible interface, fixed by its GUID, that KNmPasag implements beside
 * Midas.IAppServer for login, generic, date, program path, RMT, company and SQL calls.
 */
using System.Runtime.InteropServices;
using Midas;

namespace KNmPasagBD
{
    [ComVisible(true)]
    [Guid("11881F1E-B9D2-4169-B6B1-11F077C34EBA")]
    public interface IKNmPasag
    {
        /// <summary>
        /// Call this first, because the implementing class creates its service channel only here.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
                                string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
