// Stand-in for the Kactus application server, which can't be had here: not the real server, one class
// that lets KNmIstop's calls run, computing each answer from its input over an SQLite database in memory
// made at start from KNmIstopServer.sql. A provider is a table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using KNmIstopBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmIstopServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmIstopServer : IKNmIstopWCF
    {
        private static SqliteConnection db;
        private string user;
        private readonly Dictionary<string, object> lastParams = new Dictionary<string, object>();

        public static void Main(string[] args)
        {
            var host = Open(args.Length > 0 ? args[0] : "localhost:8733", args.Length > 1 ? args[1] : "KNmIstop");
            Console.WriteLine("Servidor KNmIstop en " + host.Description.Endpoints[0].Address + " (Enter lo detiene)");
            Console.ReadLine();
            host.Close();
        }

        public static ServiceHost Open(string hostPort, string service)
        {
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KNmIstopServer.sql")), db).ExecuteNonQuery();
            }
            var host = new ServiceHost(typeof(KNmIstopServer));
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKNmIstopWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + hostPort + "/" + service));
            host.Open();
            return host;
        }

        /* EJECUTA sql CON values EN ORDEN (UN "" SOLO NO ES VALOR): LOS NOMBRES DE LOS CAMPOS Y UN object[] POR FILA,
           A LO SUMO count FILAS SI count >= 0; SIN FILAS, LAS FILAS AFECTADAS */
        private static object[] Run(string sql, object[] values, int count)
        {
            using (var command = new SqliteCommand(sql, db))
            {
                if (values != null && !(values.Length == 1 && "".Equals(values[0])))
                    foreach (var value in values)
                        command.Parameters.Add(new SqliteParameter { Value = value });
                using (var reader = command.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                        return new object[] { reader.RecordsAffected };
                    var rows = new List<object> { Enumerable.Range(0, reader.FieldCount).Select(i => (object)reader.GetName(i)).ToArray() };
                    while (rows.Count - 1 != count && reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    return rows.ToArray();
                }
            }
        }

        private static object First(string sql, params object[] values)
        {
            var rows = Run(sql, values, 1);
            return rows.Length > 1 ? ((object[])rows[1])[0] : null;
        }

        private void LoggedIn()
        {
            if (user == null)
                throw new FaultException("Debe ingresar al sistema antes de usarlo");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var rows = Run("select * from USUARIOS where USUARIO = ? and CLAVE = ?", new[] { pDataIN[0], pDataIN[1] }, 1);
            pDataOUT = null;
            pStError = "Usuario o clave incorrectos";
            if (rows.Length < 2)
                return 1;
            pDataOUT = (object[])rows[1];
            pStError = "";
            user = (string)pDataOUT[0];
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            lastParams[ProviderName] = Params;
            var rows = Run(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params, Count);
            RecsOut = rows.Length - 1;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            var failed = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                if (MaxErrors >= 0 && failed.Count > MaxErrors)
                    break;
                try
                {
                    Run("insert into " + ProviderName + " values (" + string.Join(", ", row.Select(value => "?")) + ")", row, -1);
                }
                catch (SqliteException e)
                {
                    failed.Add(new object[] { row, e.Message });
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            return string.Join("\n", Run("select name from sqlite_master where type = 'table' order by name", null, -1).Skip(1).Select(row => ((object[])row)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            lastParams.TryGetValue(ProviderName, out var result);
            return result;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            var names = (object[])Run("select * from " + ProviderName, null, 0)[0];
            return Run("select * from " + ProviderName + " where " + names[0] + " = ?", new[] { Row is object[] row ? row[0] : Row }, -1);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            lastParams[ProviderName] = Params;
            Run(CommandText, Params as object[] ?? new[] { Params }, -1);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            Run("insert into SALIDAS values (?, ?, ?)", new object[] { user, pStCodProg, DateTime.Now }, -1);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(code => First("select RUTA from PROGRAMAS where CODIGO = ?", code) ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            Run("insert into RMT values (?, ?)", new object[] { user, string.Join(",", pDataIN) }, -1);
            return Convert.ToInt32(First("select count(*) from RMT where USUARIO = ?", user));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            Run("update USUARIOS set EMPRESA = ? where USUARIO = ?", new[] { pDataIN[0], user }, -1);
        }
    }
}
