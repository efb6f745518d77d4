// Stand-in for System.Data.OleDb, which works on Windows only and has no OLE DB provider here.
// It offers only the members that the generator calls and hands the work on to MySqlConnector
// for Provider=MySQLProv; the rest of the connection string goes to MySqlConnector as it is.
// Other providers are refused at Open. Parameters are positional '?' markers, as in OLE DB.
using System.Collections.Generic;
using MySqlConnector;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public sealed class OleDbConnection : IDisposable
    {
        private readonly string _providerConnectionString;

        internal MySqlConnection Inner { get; private set; }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
            var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };
            Provider = builder.TryGetValue("Provider", out var provider) ? Convert.ToString(provider) : "";
            builder.Remove("Provider");
            _providerConnectionString = builder.ConnectionString;
        }

        public string ConnectionString { get; }

        public string Provider { get; }

        /// <summary>
        /// Unlike System.Data.OleDb, which hands the connection to the named OLE DB provider, Open
        /// here throws for any provider whose name does not start with MySQLProv, in any letter
        /// case, before contacting a server.
        /// </summary>
        public void Open()
        {
            if (!Provider.ToUpper().StartsWith("MYSQLPROV"))
                throw new InvalidOperationException(string.Format(
                    "The OLE DB provider '{0}' is not available here; only Provider=MySQLProv is supported.", Provider));
            Inner = new MySqlConnection(_providerConnectionString);
            Inner.Open();
        }

        /// <summary>
        /// Only OleDbSchemaGuid.Tables, with restrictions {catalog, schema, name, type}; a null
        /// schema means the connection's database. Type words are OLE DB's: TABLE, VIEW.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema != OleDbSchemaGuid.Tables) throw new NotSupportedException("Only OleDbSchemaGuid.Tables is supported.");
            // The result has only these four columns, where the library's Tables rowset also
            // carries others, such as TABLE_GUID and DESCRIPTION.
            var columns = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" };
            var sql = "select * from (select TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, " +
                "case TABLE_TYPE when 'BASE TABLE' then 'TABLE' else TABLE_TYPE end as TABLE_TYPE " +
                "from information_schema.tables) t where TABLE_SCHEMA = coalesce(?, database())";
            var values = new List<object> { restrictions != null && restrictions.Length > 1 ? restrictions[1] : null };
            for (var i = 0; restrictions != null && i < restrictions.Length; i++)
            {
                if (i == 1 || restrictions[i] == null) continue;
                sql += " and " + columns[i] + " = ?";
                values.Add(restrictions[i]);
            }
            using (var adapter = new OleDbDataAdapter(sql + " order by TABLE_NAME", this))
            {
                foreach (var value in values) adapter.SelectCommand.Parameters.AddWithValue(null, value);
                var table = new DataTable("Tables");
                adapter.Fill(table);
                return table;
            }
        }

        public void Dispose()
        {
            if (Inner != null) Inner.Dispose();
        }
    }

    public sealed class OleDbParameterCollection
    {
        internal List<object> Values { get; } = new List<object>();

        /// <summary>
        /// The name is ignored: OLE DB parameters are bound by position.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        public OleDbConnection Connection { get; set; }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            var command = new MySqlCommand(CommandText, Connection.Inner);
            foreach (var value in Parameters.Values) command.Parameters.Add(new MySqlParameter { Value = value ?? DBNull.Value });
            return new OleDbDataReader(command, command.ExecuteReader(behavior));
        }

        public void Dispose()
        {
        }
    }

    public sealed class OleDbDataReader : IDisposable
    {
        private readonly MySqlCommand _command;

        internal MySqlDataReader Inner { get; }

        internal OleDbDataReader(MySqlCommand command, MySqlDataReader inner)
        {
            _command = command;
            Inner = inner;
        }

        public int FieldCount { get { return Inner.FieldCount; } }

        public bool Read() { return Inner.Read(); }

        public string GetName(int i) { return Inner.GetName(i); }

        public object GetValue(int i) { return Inner.GetValue(i); }

        public DataTable GetSchemaTable() { return Inner.GetSchemaTable(); }

        public void Dispose()
        {
            Inner.Dispose();
            _command.Dispose();
        }
    }

    public sealed class OleDbDataAdapter : IDisposable
    {
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand { CommandText = selectCommandText, Connection = selectConnection };
        }

        public OleDbCommand SelectCommand { get; }

        /// <summary>
        /// Unlike the library's Fill, which opens a closed connection for the call and closes it
        /// again, this one needs Open to have been called first, since it runs on Connection.Inner
        /// as it is.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            using (var reader = SelectCommand.ExecuteReader())
            {
                dataTable.Load(reader.Inner);
                return dataTable.Rows.Count;
            }
        }

        public void Dispose()
        {
        }
    }
}
