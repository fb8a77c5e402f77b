// Stand-in for the application server's service: one instance per session, its data in SQLite.
// A row is an object[] of column values; a list of rows is an object[] of rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmAntigBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KNmAntigServer
{
    public class KNmAntigService : IKNmAntigWCF, IDisposable
    {
        readonly string user, password;
        readonly SqliteConnection db;

        public KNmAntigService(string user, string password, string database)
        {
            (this.user, this.password) = (user, password);
            db = new SqliteConnection("Data Source=" + database);
            db.Open();
        }

        public bool LoggedIn { get; private set; }

        public void Dispose() => db.Dispose();

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn = pDataIN?.Length == 2 && Equals(pDataIN[0], user) && Equals(pDataIN[1], password);
            pDataOUT = LoggedIn ? new object[] { user } : null;
            pStError = LoggedIn ? "" : "Usuario o clave no válidos";
            return LoggedIn ? 0 : 1;
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1));
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames() =>
            Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", []).Select(row => ((object[])row)[0]).ToArray();

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var rows = Query(CommandText == "" ? "SELECT * FROM " + Table(ProviderName) : CommandText, Params ?? [], Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query($"INSERT INTO {Table(ProviderName)} VALUES ({string.Join(", ", row.Select((_, i) => "@p" + i))})", row);
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) =>
            Query("SELECT name FROM pragma_table_info(@p0)", [ProviderName]).Select(row => ((object[])row)[0]).ToArray();

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) =>
            Query("SELECT * FROM " + Table(ProviderName), []).FirstOrDefault(row => $"{((object[])row)[0]}" == $"{Row}");

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) =>
            Query(CommandText, Params as object[] ?? [Params]);

        public object AS_DataRequest(string ProviderName, object[] Data) => Data;

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN) => pDataIN.Length;

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) =>
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();

        public void ActualizarSalidas(string pStCodProg) { }

        public void AsignaEmpresa(object[] pDataIN) { }

        static string Table(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        // Runs sql with the values bound as @p0, @p1, ... and returns at most count rows (-1: all).
        object[] Query(string sql, IEnumerable<object> values, int count = -1)
        {
            using var command = db.CreateCommand();
            command.CommandText = sql;
            foreach (var value in values)
                command.Parameters.AddWithValue("@p" + command.Parameters.Count, value ?? DBNull.Value);
            using var reader = command.ExecuteReader();
            var rows = new List<object>();
            while (count != rows.Count && reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
            }
            return rows.ToArray();
        }
    }
}
