// Stand-in for System.Data.SqlClient. SQL Server does not run on these machines, so these classes
// run the project's SQL on the SQLite file named by the connection string's Data Source, through
// Microsoft.Data.Sqlite. They hold only the members the project calls, and translate only the
// T-SQL forms that the project's own SQL uses.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString) : base(connectionString) { }

        public override SqlCommand CreateCommand()
        {
            return new SqlCommand { Connection = this, Transaction = Transaction };
        }

        /// <summary>
        /// Adds the T-SQL built-ins and the functions created by CREATE FUNCTION, and creates the
        /// merge replication tables that SQL Server would have.
        /// </summary>
        public override void Open()
        {
            base.Open();
            CreateFunction("getdate", () => DateTime.Now);
            CreateFunction<string, string, string, long?>("DateDiff", (unidad, desde, hasta) => desde == null || hasta == null ? null : Marca(unidad, hasta) - Marca(unidad, desde));
            CreateFunction<string, string, long?>("DatePart", (parte, fecha) => parte.ToLowerInvariant() == "weekday" ? (long)Fecha(fecha).DayOfWeek + 1 : throw new NotSupportedException(parte));
            var funciones = new List<string[]>();
            using (var command = CreateCommand())
            {
                command.CommandText = "CREATE TABLE IF NOT EXISTS sysmergepublications (pubid varchar(36), name varchar(128));" +
                    "CREATE TABLE IF NOT EXISTS sysmergesubscriptions (pubid varchar(36), subscriber_server varchar(128), db_name varchar(128), description varchar(255), subscriber_type int, SchemaVersion int, last_sync_summary varchar(255), last_sync_date datetime);" +
                    "CREATE TABLE IF NOT EXISTS stub_funciones (nombre varchar(128) PRIMARY KEY, parametros varchar(4000), cuerpo varchar(4000))";
                command.ExecuteNonQuery();
                command.CommandText = "SELECT nombre, parametros, cuerpo FROM stub_funciones";
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        funciones.Add(new[] { reader.GetString(0), reader.GetString(1), reader.GetString(2) });
            }
            foreach (var f in funciones)
                RegistrarFuncion(f[0], f[1], f[2]);
        }

        /// <summary>
        /// A function kept by CREATE FUNCTION runs its RETURN expression with its arguments bound
        /// to its parameters.
        /// </summary>
        internal void RegistrarFuncion(string nombre, string parametros, string cuerpo)
        {
            var nombres = parametros.Split(',');
            CreateFunction(nombre, (object[] args) =>
            {
                using (var command = CreateCommand())
                {
                    command.CommandText = "SELECT " + cuerpo;
                    for (int i = 0; i < nombres.Length; i++)
                        command.Parameters.AddWithValue(nombres[i], args[i] ?? DBNull.Value);
                    return command.ExecuteScalar();
                }
            });
        }

        private static DateTime Fecha(string texto)
        {
            return DateTime.Parse(texto, CultureInfo.InvariantCulture);
        }

        // DATEDIFF counts the unit's boundaries crossed, so both ends are cut to the unit first.
        private static long Marca(string unidad, string fecha)
        {
            switch (unidad.ToLowerInvariant())
            {
                case "minute": return Fecha(fecha).Ticks / TimeSpan.TicksPerMinute;
                case "hour": return Fecha(fecha).Ticks / TimeSpan.TicksPerHour;
                default: throw new NotSupportedException(unidad);
            }
        }
    }

    public class SqlCommand : SqliteCommand
    {
        private static readonly string[][] Traducciones =
        {
            new[] { @"\bdbo\.", "" },
            new[] { @"\bgetdate\(\)\s*-\s*(\d+)", "datetime(getdate(), '-$1 days')" },
            new[] { @"\b(DateDiff|DatePart)\s*\(\s*(\w+)\s*,", "$1('$2'," },
            new[] { @"\bCAST\s*\((.+?)\s+AS\s+time\s*\)", "time($1)" },
            new[] { @"@@DATEFIRST\b", "7" },
        };
        private static readonly Regex SiExiste = new Regex(@"^\s*IF\s*EXISTS\s*(\(.*?\))(.*?)\bELSE\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Funcion = new Regex(@"\bCREATE\s+FUNCTION\s+(\w+)\s*\((.*?)\)\s*RETURNS\s+\w+\s+AS\s+BEGIN\s+RETURN\s+(.*)\bEND\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public SqlCommand() { }

        public SqlCommand(string commandText, SqlConnection connection) : base(commandText, connection) { }

        public override string CommandText
        {
            get { return base.CommandText; }
            set { base.CommandText = value == null ? null : Traducciones.Aggregate(value, (sql, t) => Regex.Replace(sql, t[0], t[1], RegexOptions.IgnoreCase)); }
        }

        public override SqlParameter CreateParameter()
        {
            return new SqlParameter();
        }

        public override int ExecuteNonQuery()
        {
            var funcion = Funcion.Match(CommandText);
            if (funcion.Success)
            {
                var parametros = string.Join(",", Regex.Matches(funcion.Groups[2].Value, @"@\w+").Select(m => m.Value));
                using (var command = ((SqlConnection)Connection).CreateCommand())
                {
                    command.CommandText = "INSERT OR REPLACE INTO stub_funciones (nombre, parametros, cuerpo) VALUES (@nombre, @parametros, @cuerpo)";
                    command.Parameters.AddWithValue("@nombre", funcion.Groups[1].Value);
                    command.Parameters.AddWithValue("@parametros", parametros);
                    command.Parameters.AddWithValue("@cuerpo", funcion.Groups[3].Value);
                    command.ExecuteNonQuery();
                }
                ((SqlConnection)Connection).RegistrarFuncion(funcion.Groups[1].Value, parametros, funcion.Groups[3].Value);
                return 0;
            }
            var si = SiExiste.Match(CommandText);
            if (!si.Success)
                return base.ExecuteNonQuery();
            var texto = CommandText;
            try
            {
                CommandText = "SELECT EXISTS" + si.Groups[1].Value;
                CommandText = (long)base.ExecuteScalar() == 1 ? si.Groups[2].Value : si.Groups[3].Value;
                return base.ExecuteNonQuery();
            }
            finally
            {
                CommandText = texto;
            }
        }
    }

    public class SqlParameter : SqliteParameter
    {
        public SqlParameter() { }

        public SqlParameter(string parameterName, object value) : base(parameterName, value) { }

        // SqliteParameter ignores SourceVersion, which the command builder sets to Original for
        // the WHERE of its UPDATE.
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        // The command builder sets Size to 0, and SqliteParameter would cut strings to it.
        public override int Size { get { return -1; } set { } }
    }

    public class SqlDataAdapter : DbDataAdapter
    {
        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
        {
            SelectCommand = new SqlCommand(selectCommandText, selectConnection);
        }

        public new SqlCommand SelectCommand
        {
            get { return (SqlCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        // An empty result would give bit columns the String type of SQLite's declared type, and
        // true would then be stored as 'True'; SQL Server gives them as Boolean.
        protected override int Fill(DataTable[] dataTables, IDataReader dataReader, int startRecord, int maxRecords)
        {
            for (int i = 0; i < dataReader.FieldCount; i++)
                if (!dataTables[0].Columns.Contains(dataReader.GetName(i)))
                    dataTables[0].Columns.Add(dataReader.GetName(i), dataReader.GetDataTypeName(i).Equals("bit", StringComparison.OrdinalIgnoreCase) ? typeof(bool) : dataReader.GetFieldType(i));
            return base.Fill(dataTables, dataReader, startRecord, maxRecords);
        }
    }

    public class SqlCommandBuilder : DbCommandBuilder
    {
        public SqlCommandBuilder(SqlDataAdapter adapter)
        {
            DataAdapter = adapter;
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }

        protected override string GetParameterName(int parameterOrdinal)
        {
            return "@p" + parameterOrdinal;
        }

        protected override string GetParameterName(string parameterName)
        {
            return "@" + parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return GetParameterName(parameterOrdinal);
        }

        // The project sets the adapter's commands itself, so no row updating handler is needed.
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
    }
}
