using System.Configuration;
using System.Data;
using Lannera.Afx.ComponentModel;
using Xunit;

// Tests share one seeded database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lannera.Afx.Tests
{
    /// <summary>
    /// The tests' way to the SQL Server stand-in named in App.config.
    /// </summary>
    internal static class SecurityDatabase
    {
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["Security"].ConnectionString; }
        }

        public static int Execute(string sql)
        {
            return SqlUtilities.ExecuteNonQuery(ConnectionString, sql, CommandType.Text);
        }
    }
}
