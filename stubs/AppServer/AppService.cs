// Stand-in for the application server: one instance per session, computing each answer of the
// IKAcPecomWCF contract from the caller's input over one SQLite in-memory database shared by all
// sessions of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using KAcPecomBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class AppService : IKAcPecomWCF
    {
        static readonly SqliteConnection Db = Open();

        public string User;
        public object Empresa;

        static SqliteConnection Open()
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            return db;
        }

        // Runs sql with args bound as @p1, @p2, ...; returns the rows, each an object[] of columns.
        static object[] Query(string sql, params object[] args)
        {
            lock (Db)
            {
                using SqliteCommand command = Db.CreateCommand();
                command.CommandText = sql;
                for (int i = 0; args != null && i < args.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + (i + 1), args[i] ?? DBNull.Value);
                }
                List<object> rows = new List<object>();
                using SqliteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(Array.ConvertAll(row, v => v is DBNull ? null : v));
                }
                return rows.ToArray();
            }
        }

        static string Table(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = new object[0];
                pStError = "No user was given";
                return 1;
            }
            User = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN[1..]);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Array.ConvertAll(Query("SELECT name FROM sqlite_master WHERE type = 'table'"), r => ((object[])r)[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Query(CommandText == "" ? "SELECT * FROM " + Table(ProviderName) : CommandText, Params);
            if (Count >= 0 && Count < rows.Length) rows = rows[..Count];
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", Enumerable.Range(1, row.Length).Select(i => "@p" + i)) + ")", row);
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, Params as object[]);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] rows = Query("SELECT * FROM " + Table(ProviderName) + " WHERE rowid = @p1", Row);
            return rows.Length > 0 ? rows[0] : null;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Array.ConvertAll(Query("SELECT name FROM pragma_table_info(@p1)", ProviderName), r => ((object[])r)[0]);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, code => (object)(code + ".exe " + pStParams));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = pDataIN[0];
            Console.WriteLine(User + " works for company " + Empresa);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine(User + " left program " + pStCodProg);
        }
    }
}
