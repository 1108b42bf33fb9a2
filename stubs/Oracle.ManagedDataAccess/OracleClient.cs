// Stand-in for Oracle's client library (assembly Oracle.ManagedDataAccess), for runs on this machine,
// where no Oracle server can run. It is not Oracle's code: it keeps only the members that the direct
// payout library calls, and hands every statement on to PostgreSQL 15 with the orafce extension
// through Npgsql. The rewrites are general ones only: "seq.nextval" becomes nextval('seq'), a bare
// sysdate becomes sysdate(), and the (+) outer-join marks are removed, so those joins run here as
// inner joins. Each use of a :name placeholder is sent as a parameter of its own, strings untyped, so
// that PostgreSQL types each use from where it stands, as Oracle does. Columns of orafce's own types
// (varchar2) are read as text. What else Oracle accepts and PostgreSQL does not is in oracle-compat.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType { Char, Varchar2, Int32, Int64, Double }

    public sealed class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection moConnection;

        // User Id=…;Password=…;Data Source=host:port/name opens the PostgreSQL database name on host:port.
        public OracleConnection(string tcConnectionstring)
        {
            NpgsqlConnectionStringBuilder loBuilder = new NpgsqlConnectionStringBuilder();
            foreach (string lcPart in tcConnectionstring.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] laPair = lcPart.Split('=', 2);
                string lcKey = laPair[0].Replace(" ", "").ToLowerInvariant();
                string lcValue = laPair.Length > 1 ? laPair[1].Trim() : string.Empty;
                if (lcKey == "userid")
                    loBuilder.Username = lcValue;
                else if (lcKey == "password")
                    loBuilder.Password = lcValue;
                else if (lcKey == "datasource")
                {
                    Match loMatch = Regex.Match(lcValue, @"^([^:/]+)(?::(\d+))?/(.+)$");
                    loBuilder.Host = loMatch.Groups[1].Value;
                    if (loMatch.Groups[2].Success)
                        loBuilder.Port = Convert.ToInt32(loMatch.Groups[2].Value);
                    loBuilder.Database = loMatch.Groups[3].Value;
                }
            }
            moConnection = new NpgsqlConnection(loBuilder.ConnectionString);
        }

        public ConnectionState State => moConnection.State;
        public void Open() => moConnection.Open();
        public void Close() => moConnection.Close();
        public void Dispose() => moConnection.Dispose();
        public OracleCommand CreateCommand() => new OracleCommand(string.Empty, this);
        public OracleTransaction BeginTransaction() => new OracleTransaction(this, moConnection.BeginTransaction());
    }

    public sealed class OracleTransaction : IDisposable
    {
        private readonly OracleConnection moConnection;
        private readonly NpgsqlTransaction moTransaction;

        internal OracleTransaction(OracleConnection toConnection, NpgsqlTransaction toTransaction)
        {
            moConnection = toConnection;
            moTransaction = toTransaction;
        }

        // As in ADO.NET, a committed or rolled back transaction has no connection.
        public OracleConnection Connection => moTransaction.Connection == null ? null : moConnection;
        public void Commit() => moTransaction.Commit();
        public void Rollback() => moTransaction.Rollback();
        public void Dispose() => moTransaction.Dispose();
    }

    public sealed class OracleCommand : IDisposable
    {
        private readonly OracleConnection moConnection;

        public OracleCommand(string tcCommandtext, OracleConnection toConnection)
        {
            CommandText = tcCommandtext;
            moConnection = toConnection;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public bool BindByName { get; set; }
        public int ArrayBindCount { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();
        public OracleTransaction Transaction { get; set; }

        // With ArrayBindCount n the statement runs n times, with element i of each array value.
        public int ExecuteNonQuery()
        {
            int lnRows = 0;
            for (int lnElement = 0; lnElement < Math.Max(ArrayBindCount, 1); lnElement++)
            {
                using NpgsqlCommand loCommand = ToNpgsql(ArrayBindCount > 0 ? lnElement : -1);
                lnRows += loCommand.ExecuteNonQuery();
            }
            return lnRows;
        }

        public void Dispose()
        {
        }

        internal NpgsqlCommand ToNpgsql(int tnElement)
        {
            string lcSql = Regex.Replace(CommandText, @"\b([A-Za-z_][\w$#]*)\.nextval\b", "nextval('$1')", RegexOptions.IgnoreCase);
            lcSql = Regex.Replace(lcSql, @"(?<![\w.])sysdate\b(?!\s*\()", "sysdate()", RegexOptions.IgnoreCase);
            NpgsqlCommand loCommand = new NpgsqlCommand(string.Empty, moConnection.moConnection);
            // Each use of a :name placeholder (outside quotes) becomes a positional parameter of its own, so that
            // PostgreSQL takes each use's type from where it stands, as Oracle does.
            loCommand.CommandText = Regex.Replace(lcSql.Replace("(+)", " "), @"'[^']*'|(?<!:):(\w+)", loMatch =>
            {
                OracleParameter loParameter = loMatch.Groups[1].Success ? Parameters.moParameters.Find(loFind => string.Equals(loFind.mcName, loMatch.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) : null;
                if (loParameter == null)
                    return loMatch.Value;
                object loValue = loParameter.Value;
                if (tnElement >= 0 && loValue is Array laValues)
                    loValue = laValues.GetValue(tnElement);
                NpgsqlParameter loNpgsqlparameter = new NpgsqlParameter { Value = loValue ?? DBNull.Value };
                // Strings go untyped, so that, as on Oracle, the column decides their type.
                if (loValue is string)
                    loNpgsqlparameter.NpgsqlDbType = NpgsqlDbType.Unknown;
                loCommand.Parameters.Add(loNpgsqlparameter);
                return "$" + loCommand.Parameters.Count;
            });
            return loCommand;
        }
    }

    public sealed class OracleParameter : IDisposable
    {
        internal readonly string mcName;

        public OracleParameter(string tcName, object toValue)
        {
            mcName = tcName;
            Value = toValue;
        }

        // The value decides the type sent to the server; the Oracle type is not needed for that.
        public OracleParameter(string tcName, OracleDbType tnType)
        {
            mcName = tcName;
        }

        public OracleParameter(string tcName, OracleDbType tnType, int tnSize, ParameterDirection tnDirection) : this(tcName, tnType)
        {
        }

        public object Value { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class OracleParameterCollection
    {
        internal readonly List<OracleParameter> moParameters = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter toParameter)
        {
            moParameters.Add(toParameter);
            return toParameter;
        }

        public OracleParameter Add(string tcName, object toValue) => Add(new OracleParameter(tcName, toValue));
        public OracleParameter Add(string tcName, OracleDbType tnType) => Add(new OracleParameter(tcName, tnType));
        public void AddRange(OracleParameter[] taParameters) => moParameters.AddRange(taParameters);
        public void Clear() => moParameters.Clear();
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter()
        {
        }

        public OracleDataAdapter(string tcSql, OracleConnection toConnection) : this(new OracleCommand(tcSql, toConnection))
        {
        }

        public OracleDataAdapter(OracleCommand toCommand)
        {
            SelectCommand = toCommand;
        }

        public OracleCommand SelectCommand { get; set; }

        // DbDataAdapter.Fill itself: no keys, no read-only columns.
        public int Fill(DataTable toTable)
        {
            using NpgsqlCommand loCommand = SelectCommand.ToNpgsql(-1);
            // orafce's own types (varchar2, nvarchar2) have no Npgsql mapping: those columns come as text.
            using (NpgsqlDataReader loReader = loCommand.ExecuteReader(CommandBehavior.SchemaOnly))
            {
                bool[] laText = new bool[loReader.FieldCount];
                for (int lnField = 0; lnField < laText.Length; lnField++)
                    laText[lnField] = loReader.GetDataTypeName(lnField).StartsWith("oracle.");
                loCommand.UnknownResultTypeList = laText;
            }
            using NpgsqlDataAdapter loAdapter = new NpgsqlDataAdapter(loCommand);
            return loAdapter.Fill(toTable);
        }

        public void Dispose()
        {
        }
    }
}
