// Part of the stand-in application server: plain answers computed from each call's input, with no
// database behind them. One instance serves one connection, so that a session keeps its login;
// the providers' rows are kept in memory and shared by every connection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KSlInselBD.ServiceReference;

namespace AppServer
{
    class KSlInselService : IKSlInselWCF
    {
        static readonly ConcurrentDictionary<string, List<object>> Rows = new ConcurrentDictionary<string, List<object>>();
        static readonly ConcurrentDictionary<string, object> Params = new ConcurrentDictionary<string, object>();

        string user;
        object company;

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> rows = Rows.GetOrAdd(ProviderName, _ => new List<object>());
            lock (rows)
                rows.Add(Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            if (!Rows.TryGetValue(ProviderName, out List<object> rows))
                throw new FaultException("Unknown provider " + ProviderName);
            object[] records;
            lock (rows)
                records = (Count < 0 ? rows : rows.Take(Count)).ToArray();
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data) => Data;

        public object AS_GetProviderNames() => Rows.Keys.ToArray<object>();

        public object AS_GetParams(string ProviderName, ref object OwnerData) => Params.GetValueOrDefault(ProviderName);

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) => Row;

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) =>
            KSlInselService.Params[ProviderName] = Params;

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN[0] as string;
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(name))
            {
                pStError = "No user given";
                return 1;
            }
            Console.WriteLine("Login: " + name);
            user = name;
            pDataOUT = new object[] { name };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public void ActualizarSalidas(string pStCodProg) =>
            Console.WriteLine("Exit of program " + pStCodProg + ", user " + user + ", company " + company);

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) =>
            pDataOUT = pArrPrograma.Select(program => (object)(program + "/" + pStParams)).ToArray();

        public int GenerarRMT(object[] pDataIN)
        {
            Console.WriteLine("RMT: " + string.Join(", ", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0];
            Console.WriteLine("Company: " + company);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sql = pDataIN[0] as string;
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(sql))
            {
                pStError = "No SQL text given";
                return 1;
            }
            Console.WriteLine("SQL: " + sql);
            pDataOUT = pDataIN;
            return 0;
        }
    }
}
