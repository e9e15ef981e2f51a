// Stand-in for the application server that the bridge talks to, which these machines lack. It
// hosts the bridge's own IBridgeService on net.tcp://localhost:<port>/KNmCtrchWCF, one service
// instance per session, with its data in an in-memory SQLite database built from appserver.sql.
// Start: mono AppServer.exe [port] (8523 when none is given); it runs until it is stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusBridge.ServiceReference;
using KactusDiscovery;
using Mono.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// Hosts IBridgeService over net.tcp on localhost, with one service instance per session. All
    /// sessions share one in-memory SQLite connection, filled from the embedded appserver.sql
    /// script and disposed when the host closes. Each session keeps its own user, user type and
    /// company: ProgramLogin sets them and AsignaEmpresa changes the company. Most other calls
    /// fault until a login has succeeded. Database work runs through Sql, which checks the session,
    /// locks the shared connection and turns SQLite errors into faults. EjecutarSQL is the
    /// exception: it returns such errors as a code and text instead. Provider calls treat the
    /// provider name as a table name. Result packets carry the column names first, then the rows,
    /// with database nulls as null.
    /// </summary>
    public class AppServerHost : ServiceHost
    {
        public SqliteConnection Db { get; private set; }

        public AppServerHost(int port) : base(typeof(BridgeService))
        {
            Db = new SqliteConnection("Data Source=:memory:");
            Db.Open();
            using (StreamReader sql = new StreamReader(typeof(AppServerHost).Assembly.GetManifestResourceStream("appserver.sql")))
            using (SqliteCommand cmd = new SqliteCommand(sql.ReadToEnd(), Db))
                cmd.ExecuteNonQuery();

            ServiceEndpoint endpoint = AddServiceEndpoint(typeof(IBridgeService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmCtrchWCF");
            KnownTypesSerializerBehavior.ApplyTo(endpoint.Contract);
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            Db.Dispose();
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            AppServerHost host = new AppServerHost(port);
            host.Open();
            Console.WriteLine("Stand-in application server listening on net.tcp://localhost:" + port + "/KNmCtrchWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class BridgeService : IBridgeService
    {
        const string NoSession = "No hay una sesión iniciada";

        string user;
        string userType;
        string company;

        static SqliteConnection Db
        {
            get { return ((AppServerHost)OperationContext.Current.Host).Db; }
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static object[] Values(object value)
        {
            return value as object[] ?? new[] { value };
        }

        static SqliteCommand Command(string sql, IEnumerable<object> values)
        {
            SqliteCommand cmd = new SqliteCommand(sql, Db);
            foreach (object value in values ?? new object[0])
                cmd.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
            return cmd;
        }

        /// <summary>Column names first, then the rows (at most count when count >= 0); null for DB nulls.</summary>
        static object[] Packet(SqliteCommand cmd, int count)
        {
            using (cmd)
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                List<object> packet = new List<object>();
                packet.Add(Enumerable.Range(0, reader.FieldCount).Select(i => (object)reader.GetName(i)).ToArray());
                while ((count < 0 || packet.Count <= count) && reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    packet.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                }
                return packet.ToArray();
            }
        }

        static object[] Rows(string sql, params object[] values)
        {
            return Packet(Command(sql, values), -1).Skip(1).ToArray();
        }

        /// <summary>The provider's (table's) column names; an unknown table is a fault.</summary>
        static string[] Columns(string table)
        {
            string[] columns = Rows("SELECT name FROM pragma_table_info(?)", table).Select(r => (string)((object[])r)[0]).ToArray();
            if (columns.Length == 0)
                throw new FaultException("Proveedor desconocido: " + table);
            return columns;
        }

        static object[] Matching(string table, object[] values)
        {
            string where = string.Join(" AND ", Columns(table).Take(values.Length).Select(c => Quote(c) + " = ?"));
            return Packet(Command("SELECT * FROM " + Quote(table) + (where == "" ? "" : " WHERE " + where), values), -1);
        }

        void RequireSession()
        {
            if (user == null)
                throw new FaultException(NoSession);
        }

        /// <summary>Runs work for a logged-in session under the database lock; an SQL error is a fault.</summary>
        T Sql<T>(Func<T> work)
        {
            RequireSession();
            lock (Db)
            {
                try
                {
                    return work();
                }
                catch (SqliteException e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object[] delta = (object[])Delta;
            object[] names = (object[])delta[0];
            List<object> failed = new List<object> { names };
            Sql(() =>
            {
                Columns(ProviderName);
                string sql = "INSERT INTO " + Quote(ProviderName) + " (" + string.Join(", ", names.Select(n => Quote((string)n)))
                    + ") VALUES (" + string.Join(", ", names.Select(n => "?")) + ")";
                foreach (object row in delta.Skip(1))
                {
                    if (MaxErrors >= 0 && failed.Count - 1 > MaxErrors)
                        break;
                    try
                    {
                        using (SqliteCommand cmd = Command(sql, (object[])row))
                            cmd.ExecuteNonQuery();
                    }
                    catch (SqliteException)
                    {
                        failed.Add(row);
                    }
                }
                return 0;
            });
            ErrorCount = failed.Count - 1;
            return ErrorCount == 0 ? null : failed.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] values = Params;
            object[] packet = Sql(() =>
            {
                Columns(ProviderName);
                return string.IsNullOrEmpty(CommandText)
                    ? Packet(Command("SELECT * FROM " + Quote(ProviderName), null), Count)
                    : Packet(Command(CommandText, values), Count);
            });
            RecsOut = packet.Length - 1;
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Sql(() => Matching(ProviderName, Data));
        }

        public object AS_GetProviderNames()
        {
            return Sql(() => string.Join(",", Rows("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name")
                .Select(r => ((object[])r)[0])));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Sql(() => Columns(ProviderName).Cast<object>().ToArray());
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Sql(() => Matching(ProviderName, Values(Row)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] values = Values(Params);
            Sql(() =>
            {
                Columns(ProviderName);
                using (SqliteCommand cmd = Command(CommandText, values))
                    return cmd.ExecuteNonQuery();
            });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] found;
            lock (Db)
                found = Rows("SELECT code, user_type FROM users WHERE code = ? AND password = ?", pDataIN);
            if (found.Length == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            pDataOUT = (object[])found[0];
            user = (string)pDataOUT[0];
            userType = (string)pDataOUT[1];
            company = null;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireSession();
            Dictionary<string, string> session = new Dictionary<string, string>
            {
                { "user", user }, { "user_type", userType }, { "company", company }
            };
            pDataOUT = pDataIN.Select(name =>
            {
                string value;
                return (object)(session.TryGetValue(Convert.ToString(name), out value) && value != null ? value : "");
            }).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sql(() =>
            {
                using (SqliteCommand cmd = Command("UPDATE programs SET exits = exits + 1 WHERE code = ?", new object[] { pStCodProg }))
                    if (cmd.ExecuteNonQuery() == 0)
                        throw new FaultException("Programa desconocido: " + pStCodProg);
                return 0;
            });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Sql(() => pArrPrograma.Select(code =>
            {
                object[] found = Rows("SELECT path FROM programs WHERE code = ? AND user_type = ?", code, pStTipUsua);
                return found.Length == 0 ? "" : (object)(((object[])found[0])[0] + " " + pStParams).Trim();
            }).ToArray());
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Sql(() => Convert.ToInt32(((object[])Rows("INSERT INTO rmt (user_code, company, data) VALUES (?, ?, ?); SELECT last_insert_rowid()",
                user, company, string.Join("|", pDataIN))[0])[0]));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            string code = Convert.ToString(pDataIN[0]);
            if (Sql(() => Rows("SELECT code FROM companies WHERE code = ?", code)).Length == 0)
                throw new FaultException("Empresa desconocida: " + code);
            company = code;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (user == null)
            {
                pStError = NoSession;
                return 1;
            }
            try
            {
                lock (Db)
                    pDataOUT = Packet(Command(Convert.ToString(pDataIN[0]), null), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }
    }
}
