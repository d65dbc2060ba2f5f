// Stand-in for SQL Server (a small TDS server over MariaDB), used only to run this project's code here.
using System.Data;
using MySqlConnector;

namespace SqlServerStandIn;

/// <summary>Runs a session's batches and RPCs on its own MariaDB connection and writes the results as TDS tokens.</summary>
public sealed class MariaDbBridge : IDisposable
{
    private readonly MySqlConnection _connection;

    public MariaDbBridge(string connectionString, string database)
    {
        var builder = new MySqlConnectionStringBuilder(connectionString) { Database = database };
        _connection = new MySqlConnection(builder.ConnectionString);
        _connection.Open();
    }

    public void Dispose() => _connection.Dispose();

    public void RunBatch(string sql, TdsWriter reply) => Run(reply, false, () => new MySqlCommand(sql, _connection));

    public void RunRpc(byte[] payload, int start, TdsWriter reply) => Run(reply, true, () =>
    {
        RpcRequest rpc = RpcRequest.Parse(payload, start);
        var command = new MySqlCommand { Connection = _connection };
        IEnumerable<RpcParameter> arguments = rpc.Parameters;
        if (rpc.ProcId == 10 || IsExecuteSql(rpc.ProcName))
        {
            // sp_executesql: statement, parameter declarations, then the parameters themselves
            command.CommandText = Convert.ToString(rpc.Parameters[0].Value);
            arguments = rpc.Parameters.Skip(2);
        }
        else if (rpc.ProcName == null)
        {
            throw new NotSupportedException($"RPC procedure id {rpc.ProcId} is not supported by the stand-in");
        }
        else
        {
            command.CommandType = CommandType.StoredProcedure;
            // Unlike SQL Server, where the middle part names a schema, a schema other than dbo
            // names a MariaDB database here. Security.Pr_GetToken runs Security.Pr_GetToken, dbo.X
            // runs X, and [db].[dbo].[X] runs db.X.
            command.CommandText = ProcedureName(rpc.ProcName);
        }
        foreach (RpcParameter argument in arguments) command.Parameters.AddWithValue(argument.Name, argument.Value);
        return command;
    });

    private static bool IsExecuteSql(string name) =>
        name != null && name.Replace("[", "").Replace("]", "").Split('.').Last().Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);

    /// <summary>[db].[schema].[proc] or schema.proc: a schema other than dbo names the MariaDB database.</summary>
    private static string ProcedureName(string name)
    {
        string[] parts = name.Replace("[", "").Replace("]", "").Split('.');
        string procedure = parts[^1];
        string database = parts.Length >= 2 && !parts[^2].Equals("dbo", StringComparison.OrdinalIgnoreCase) && parts[^2] != ""
            ? parts[^2]
            : parts.Length == 3 ? parts[0] : null;
        return string.IsNullOrEmpty(database) ? procedure : database + "." + procedure;
    }

    private void Run(TdsWriter reply, bool rpc, Func<MySqlCommand> createCommand)
    {
        byte done = rpc ? TdsWriter.DoneInProc : TdsWriter.Done;
        try
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Close();
                _connection.Open();
            }
            using MySqlCommand command = createCommand();
            int resultSets = 0, affected;
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    var schema = reader.GetColumnSchema();
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                    List<OutColumn> columns = Describe(reader, schema, rows);
                    reply.ColMetadata(columns);
                    foreach (object[] row in rows) reply.Row(columns, row);
                    reply.DoneToken(done, TdsWriter.DoneMore | TdsWriter.DoneCount, TdsWriter.CmdSelect, rows.Count);
                    resultSets++;
                } while (reader.NextResult());
                reader.Close();
                affected = reader.RecordsAffected;
            }

            if (rpc)
            {
                if (affected > 0 || (affected == 0 && resultSets == 0))
                    reply.DoneToken(TdsWriter.DoneInProc, TdsWriter.DoneMore | TdsWriter.DoneCount, TdsWriter.CmdOther, affected);
                // The return status is always 0 and no output parameter values are sent, unlike
                // SQL Server, which returns the procedure's RETURN value and its output
                // parameters.
                reply.ReturnStatus(0);
                reply.DoneToken(TdsWriter.DoneProc, TdsWriter.DoneFinal, 0, 0);
            }
            else if (affected >= 0)
                reply.DoneToken(TdsWriter.Done, TdsWriter.DoneCount, TdsWriter.CmdOther, affected);
            else
                reply.DoneToken(TdsWriter.Done, TdsWriter.DoneFinal, 0, 0);
        }
        catch (Exception e)
        {
            if (e is not MySqlException) Console.Error.WriteLine(e);
            // Errors carry MariaDB's own error number, or 50000 for any other exception, always at
            // state 1 and severity 16, rather than SQL Server's numbers for the same faults.
            reply.Error(e is MySqlException m ? m.Number : 50000, 1, 16, e.Message);
            reply.DoneToken(rpc ? TdsWriter.DoneProc : TdsWriter.Done, TdsWriter.DoneError, 0, 0);
        }
    }

    /// <summary>Chooses the TDS type of each column from the .NET type MySqlConnector gives it.</summary>
    private static List<OutColumn> Describe(MySqlDataReader reader, IReadOnlyList<System.Data.Common.DbColumn> schema, List<object[]> rows)
    {
        var columns = new List<OutColumn>();
        for (int i = 0; i < reader.FieldCount; i++)
        {
            var column = new OutColumn { Name = reader.GetName(i) };
            Type type = reader.GetFieldType(i);
            if (type == typeof(bool) || schema[i] is MySqlDbColumn { ProviderType: MySqlDbType.Bit, ColumnSize: 1 })
                column.Kind = ColumnKind.Bit;
            else if (type == typeof(byte)) Integer(column, 1);
            else if (type == typeof(sbyte) || type == typeof(short)) Integer(column, 2);
            else if (type == typeof(ushort) || type == typeof(int)) Integer(column, 4);
            else if (type == typeof(uint) || type == typeof(long)) Integer(column, 8);
            else if (type == typeof(ulong)) { column.Kind = ColumnKind.Decimal; column.Precision = 20; }
            else if (type == typeof(decimal))
            {
                column.Kind = ColumnKind.Decimal;
                column.Precision = (byte)Math.Clamp(schema[i].NumericPrecision ?? 38, 1, 38);
                column.Scale = (byte)Math.Clamp(schema[i].NumericScale ?? 0, 0, column.Precision);
            }
            else if (type == typeof(float)) { column.Kind = ColumnKind.Float; column.Length = 4; }
            else if (type == typeof(double)) { column.Kind = ColumnKind.Float; column.Length = 8; }
            else if (type == typeof(DateTime)) column.Kind = ColumnKind.DateTime2;
            else if (type == typeof(TimeSpan)) column.Kind = ColumnKind.Time;
            else if (type == typeof(Guid)) column.Kind = ColumnKind.Guid;
            else if (type == typeof(byte[]))
            {
                column.Kind = ColumnKind.VarBinary;
                column.Max = rows.Any(r => r[i] is byte[] b && b.Length > 8000);
            }
            else if (type == typeof(string) && schema[i].ColumnSize > 16777215) // LONGTEXT (MEDIUMTEXT and smaller stay text)
                column.Kind = ColumnKind.Xml;
            else
            {
                column.Kind = ColumnKind.NVarChar;
                column.Max = rows.Any(r => r[i] is not DBNull && Convert.ToString(r[i]).Length > 4000);
            }
            columns.Add(column);
        }
        return columns;
    }

    private static void Integer(OutColumn column, int length)
    {
        column.Kind = ColumnKind.Int;
        column.Length = length;
    }
}
