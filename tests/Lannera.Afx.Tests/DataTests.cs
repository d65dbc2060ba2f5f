/*
 * Runs SqlUtilities' helpers (data tables, scalars, non-queries, readers, parameter lists and
 * CLR-to-DbType mapping) against the Security schema through System.Data.SqlClient. It also checks
 * Connection.TryConnect, which returns true with an empty message on success and false with a
 * message starting "Connection Failed - " on failure. Those checks cover a SqlClient string, an
 * ODBC string, an OLE DB string and an HTTP address answered by a local HttpListener.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Lannera.Afx.ComponentModel;
using Xunit;

namespace Lannera.Afx.Tests
{
    /// <summary>
    /// SqlUtilities and Connection.TryConnect on the SQL Server stand-in and the MariaDB behind it.
    /// </summary>
    public class DataTests
    {
        private static readonly string Cs = SecurityDatabase.ConnectionString;
        private const string Odbc = "Driver={MariaDB Unicode};Server=127.0.0.1;Port=3307;User=root;Password=;";

        [Fact]
        public void FetchDataTableReadsTheRows()
        {
            var table = SqlUtilities.FetchDataTable(Cs, "SELECT u.UserID, u.Email FROM Security.Users u WHERE u.UserID >= @id ORDER BY u.UserID", CommandType.Text, new SqlParameter("@id", 1L));
            // The data holds users 1 and 2 (ada and bob, as the later tests show), so UserID >= 1
            // yields both rows in id order.
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(1L, table.Rows[0]["UserID"]);
            Assert.Equal("bob@example.local", table.Rows[1]["Email"]);
        }

        [Fact]
        public void ScalarAndNonQuery()
        {
            const string Email = "SELECT u.Email FROM Security.Users u WHERE u.UserID = @id";
            Assert.Equal("ada@example.local", SqlUtilities.ExecuteScalar<string>(Cs, Email, CommandType.Text, new SqlParameter("@id", 1L)));
            // An id with no row yields null for a string rather than an exception.
            Assert.Null(SqlUtilities.ExecuteScalar<string>(Cs, Email, CommandType.Text, new SqlParameter("@id", 99L)));
            // ExecuteNonQuery returns the affected-row count, here the one row for user 1.
            Assert.Equal(1, SqlUtilities.ExecuteNonQuery(Cs, "UPDATE Security.Users u SET u.Challenge = NULL WHERE u.UserID = @id", CommandType.Text, new SqlParameter("@id", 1L)));
            // With CommandType.StoredProcedure the text is the procedure name, and the two named
            // parameters become its arguments; bob's id comes back as a long.
            Assert.Equal(2L, SqlUtilities.ExecuteScalar<long>(Cs, "Security.Pr_GetUserID", CommandType.StoredProcedure,
                new SqlParameter("@UserName", "bob@example.local"), new SqlParameter("@AuthMode", "Forms")));
        }

        [Fact]
        public void ReadersHandTheResultOn()
        {
            var emails = SqlUtilities.ExecuteReader(Cs, "SELECT u.Email FROM Security.Users u ORDER BY u.UserID", CommandType.Text, CommandBehavior.Default, reader =>
            {
                var list = new List<string>();
                while (reader.Read()) list.Add(reader.GetString(0));
                return list;
            });
            Assert.Equal(new[] { "ada@example.local", "bob@example.local" }, emails);

            // Without a callback the open reader is handed to the caller, who must dispose it.
            // With CloseConnection, disposing it also closes the connection the helper opened.
            using (var reader = SqlUtilities.ExecuteReader(Cs, "SELECT u.FirstName FROM Security.Users u WHERE u.UserID = 2", CommandType.Text, CommandBehavior.CloseConnection))
            {
                Assert.True(reader.Read());
                Assert.Equal("Bob", reader.GetString(0));
            }

            // A LONGTEXT column travels as SQL Server's xml type.
            var name = SqlUtilities.ExecuteReader<string>(Cs, "SELECT JSON_UNQUOTE(JSON_QUOTE('<User Name=\"Ada\" />'))", CommandType.Text, (XmlReader reader) =>
            {
                // The XmlReader starts before the document, so MoveToContent moves onto the User
                // element before its attribute is read.
                reader.MoveToContent();
                return reader.GetAttribute("Name");
            });
            Assert.Equal("Ada", name);
        }

        [Fact]
        public void AddParametersTakesPairsOrSqlParameters()
        {
            var command = SqlUtilities.CreateCommand(Cs, "SELECT CONCAT(@a, @b, @c)", CommandType.Text);
            // A name followed by a value counts as one parameter, while SqlParameter objects are
            // added as they are, so the three pieces concatenate to "xyz".
            command.AddParameters("@a", "x", new SqlParameter("@b", "y"), new SqlParameter("@c", "z"));
            Assert.Equal("xyz", command.ExecuteScalar<string>());
        }

        [Fact]
        public void SqlErrorsArriveAsSqlException()
        {
            // The MariaDB error is relayed as a TDS error token, so SqlClient raises SqlException
            // with a message naming the missing table.
            var e = Assert.Throws<SqlException>(() => SqlUtilities.ExecuteNonQuery(Cs, "SELECT * FROM Security.NoSuchTable", CommandType.Text));
            Assert.Contains("NoSuchTable", e.Message);
        }

        /// <summary>
        /// A nullable int maps to DbType.Object rather than Int32, so the mapping does not unwrap
        /// Nullable.
        /// </summary>
        [Theory]
        [InlineData(typeof(string), DbType.AnsiString)]
        [InlineData(typeof(long), DbType.Int64)]
        [InlineData(typeof(XmlDocument), DbType.Xml)]
        [InlineData(typeof(int?), DbType.Object)]
        public void ConvertToDbTypeMapsClrTypes(Type type, DbType expected)
        {
            Assert.Equal(expected, SqlUtilities.ConvertToDbType(type));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        [InlineData(4)]
        public void DatabasesConnect(short type)
        {
            string message;
            // The message is passed as the assertion text so a failure shows its reason. Type 1
            // gets the SqlClient string, and types 3 and 4 get the ODBC string.
            Assert.True(Connection.TryConnect(type, type == 1 ? Cs : Odbc, 0, null, null, null, out message), message);
            Assert.Equal("", message);
        }

        /// <summary>
        /// The SqlClient case targets port 1 with a three-second timeout so the failure comes
        /// quickly.
        /// </summary>
        [Theory]
        [InlineData(1, "Server=127.0.0.1,1;User Id=sa;Password=x;Encrypt=False;Connect Timeout=3")]
        [InlineData(2, "Provider=SQLOLEDB;Data Source=127.0.0.1")]
        [InlineData(3, "Driver={No Such Driver};Server=127.0.0.1")]
        public void FailuresComeBackAsTheMessage(short type, string connectionString)
        {
            string message;
            Assert.False(Connection.TryConnect(type, connectionString, 0, null, null, null, out message));
            Assert.StartsWith("Connection Failed - ", message);
        }

        [Fact]
        public async Task WebAddressAnswersOk()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18765/");
            listener.Start();
            try
            {
                var serve = Task.Run(() =>
                {
                    // The listener serves exactly two requests, one for each TryConnect below.
                    // Awaiting serve afterwards confirms both arrived.
                    for (var i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        // Only /ok answers 200; the 404 for /missing is what TryConnect must
                        // report as a failure.
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/ok" ? 200 : 404;
                        context.Response.Close();
                    }
                });
                string message;
                Assert.True(Connection.TryConnect(5, "http://127.0.0.1:18765/ok", 0, null, null, null, out message), message);
                Assert.False(Connection.TryConnect(5, "http://127.0.0.1:18765/missing", 0, null, null, null, out message));
                Assert.StartsWith("Connection Failed - ", message);
                await serve;
            }
            finally
            {
                // Stopping in finally frees the fixed port even when an assertion fails.
                listener.Stop();
            }
        }
    }
}
