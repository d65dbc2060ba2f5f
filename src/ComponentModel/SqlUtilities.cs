/*
 * Wraps SqlCommand execution. Static overloads that take a connection string build a command with
 * CreateCommand and forward it to extension methods on SqlCommand. Most of these funnel through
 * ExecuteCommand, which opens the connection, runs a caller's delegate and then disposes both
 * command and connection, so results must be fully read inside that delegate. The overload that
 * returns a SqlDataReader instead opens the connection only if closed and leaves the live reader
 * and connection to the caller. AddParameters and ConvertToDbType help with parameter setup.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace Lannera.Afx.ComponentModel
{
    /// <summary>
    /// Used for SqlCommand Wrapping
    /// </summary>
    public static class SqlUtilities
    {
        public static DataTable FetchDataTable(string connectionString, string commandText, CommandType commandType, params SqlParameter[] parameters)
        {
            return FetchDataTable(CreateCommand(connectionString, commandText, commandType, parameters));
        }

        public static DataTable FetchDataTable(this SqlCommand command)
        {
            // The rows are loaded into the DataTable before the reader and connection are
            // disposed, so the table stays usable afterwards.
            return command.ExecuteReader<DataTable>(CommandBehavior.Default, reader =>
            {
                var table = new DataTable();
                table.Load(reader, LoadOption.OverwriteChanges);
                return table;
            });
        }

        public static SqlCommand CreateCommand(string connectionString, string commandText, CommandType commandType, params SqlParameter[] parameters)
        {
            // Each command gets its own new SqlConnection, which ExecuteCommand later disposes
            // along with the command.
            var command = new SqlCommand {Connection = new SqlConnection(connectionString), CommandText = commandText, CommandType = commandType};

            // A null or empty parameter array adds nothing.
            if (parameters != null && parameters.Length != 0)
            {
                command.Parameters.AddRange(parameters);
            }
            return command;
        }

        public static T ExecuteCommand<T>(this SqlCommand command, CommandHandler<T> handler)
        {
            if (handler != null)
            {
                T result;
                // The nested using blocks dispose the connection before the command, even when the
                // handler throws.
                using (command)
                using (command.Connection)
                {
                    // Expects a closed connection. SqlConnection.Open throws if the connection is
                    // already open.
                    command.Connection.Open();
                    result = handler(command);
                }
                return result;
            }
            // This is reached only for a null handler.
            throw new ArgumentNullException("handler");
        }

        public static int ExecuteNonQuery(string connectionString, string commandText, CommandType commandType, params SqlParameter[] parameters)
        {
            return ExecuteNonQuery(CreateCommand(connectionString, commandText, commandType, parameters));
        }

        public static int ExecuteNonQuery(this SqlCommand command)
        {
            return command.ExecuteCommand(cmd => cmd.ExecuteNonQuery());
        }

        public static T ExecuteScalar<T>(string connectionString, string commandText, CommandType commandType, params SqlParameter[] parameters)
        {
            return ExecuteScalar<T>(CreateCommand(connectionString, commandText, commandType, parameters));
        }

        public static T ExecuteScalar<T>(this SqlCommand command)
        {
            return command.ExecuteCommand<T>(cmd =>
            {
                // ExecuteScalar returns the first column of the first row, and null when there are
                // no rows.
                object result = cmd.ExecuteScalar();
                if (Convert.IsDBNull(result) || result == null)
                {
                    return default(T);
                }
                // This is an unboxing cast, so T must match the column's CLR type exactly. For
                // example, an int column read as long throws InvalidCastException.
                return (T)result;
            });
        }

        public static T ExecuteReader<T>(string connectionString, string commandText, CommandType commandType, CommandBehavior commandBehavior, DataReaderHandler<T> handler, params SqlParameter[] parameters)
        {
            return ExecuteReader<T>(CreateCommand(connectionString, commandText, commandType, parameters), commandBehavior, handler);
        }

        public static T ExecuteReader<T>(this SqlCommand command, CommandBehavior commandBehavior, DataReaderHandler<T> handler)
        {
            if (handler != null)
            {
                return command.ExecuteCommand<T>(cmd =>
                {
                    // The reader is closed before ExecuteCommand closes the connection. The
                    // handler must finish reading inside the delegate.
                    using (SqlDataReader reader = cmd.ExecuteReader(commandBehavior))
                    {
                        return handler(reader);
                    }
                });
            }
            throw new ArgumentNullException("handler");
        }

        public static SqlDataReader ExecuteReader(string connectionString, string commandText, CommandType commandType, CommandBehavior commandBehavior, params SqlParameter[] parameters)
        {
            return ExecuteReader(CreateCommand(connectionString, commandText, commandType, parameters), commandBehavior);
        }

        public static SqlDataReader ExecuteReader(this SqlCommand command, CommandBehavior commandBehavior)
        {
            // Opens only a closed connection. The reader is returned live, so the caller must
            // close it, and CommandBehavior.CloseConnection closes the connection along with it.
            if (command.Connection.State == ConnectionState.Closed)
            {
                command.Connection.Open();
            }
            return command.ExecuteReader(commandBehavior);
        } 

        public static T ExecuteReader<T>(string connectionString, string commandText, CommandType commandType, XmlReaderHandler<T> handler, params SqlParameter[] parameters)
        {
            return ExecuteReader<T>(CreateCommand(connectionString, commandText, commandType, parameters), handler);
        }

        public static T ExecuteReader<T>(this SqlCommand command, XmlReaderHandler<T> handler)
        {
            if (handler != null)
            {
                return command.ExecuteCommand<T>(cmd =>
                {
                    // ExecuteXmlReader expects the command to return XML, as a FOR XML query does.
                    // The reader is disposed when the handler returns.
                    using (XmlReader reader = cmd.ExecuteXmlReader())
                    {
                        return handler(reader);
                    }
                });
            }
            throw new ArgumentNullException("handler");
        }

        public static void AddParameters(this SqlCommand command, params object[] parameters)
        {
            if (parameters != null && parameters.Length != 0)
            {
                // Walks the array in steps of two. ("@id", 5, "@name", "x") gives two AddWithValue
                // calls, named by the ToString of the even entries.
                for (int i = 0; i < parameters.Length; i += 2)
                {
                    // When the even entry is a SqlParameter, it and the following entry are both
                    // added as SqlParameter objects through a cast.
                    if (parameters[i] is SqlParameter)
                    {
                        command.Parameters.Add((SqlParameter)parameters[i]);
                        if (i + 1 < parameters.Length)
                        {
                            command.Parameters.Add((SqlParameter)parameters[i + 1]);
                        }
                    }
                    else
                    {
                        command.Parameters.AddWithValue(parameters[i].ToString(), parameters[i + 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Matches exact CLR types only. Nullable types such as int? are not listed and fall
        /// through to DbType.Object, and string maps to the non-Unicode AnsiString.
        /// </summary>
        public static DbType ConvertToDbType(Type type)
        {
            if (type == typeof (short))
            {
                return DbType.Int16;
            }
            if (type == typeof (int))
            {
                return DbType.Int32;
            }
            if (type == typeof (long))
            {
                return DbType.Int64;
            }
            if (type == typeof (bool))
            {
                return DbType.Boolean;
            }
            if (type == typeof (byte))
            {
                return DbType.Byte;
            }
            if (type == typeof (DateTime))
            {
                return DbType.DateTime;
            }
            if (type == typeof (double))
            {
                return DbType.Double;
            }
            if (type == typeof (decimal))
            {
                return DbType.Decimal;
            }
            if (type == typeof (Guid))
            {
                return DbType.Guid;
            }
            if (type == typeof (SByte))
            {
                return DbType.SByte;
            }
            if (type == typeof (float))
            {
                return DbType.Single;
            }
            if (type == typeof (string))
            {
                return DbType.AnsiString;
            }
            // Only XmlDocument maps to Xml. XElement and other XML types return Object.
            if (type == typeof (XmlDocument))
            {
                return DbType.Xml;
            }
            return DbType.Object;
        }
    }
}
