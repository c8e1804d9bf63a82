/*
 * Declares the COM-visible contract, under a fixed interface GUID, through which COM clients reach
 * the login, generic call, server date, program path, SQL and company operations of the bridge
 * class. Set_Appserver has to run before the others, because it is what sets up the server
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using KSlInselBD.ServiceReference;
using KactusDiscovery;

namespace KSlInselBD
{
    [Guid("F54A3230-2D1B-4AE8-BEAB-41DD891928FF")]
    [ComVisible(true)]
    public interface IKSlInsel
    {
        void Set_Appserver(string address, string serviceName);
        int ProgramLogin(object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out Object pDataOUT, out String pStError);
    }
}
