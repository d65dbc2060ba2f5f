using System.Data;
using MySql.Data.MySqlClient;

namespace Lannera.Afx.Example
{
    /// <summary>
    /// MariaDB 10.10+ lists collations with a NULL Id, which MySql.Data cannot read; this asks
    /// only for those with an Id. Named in the connection string (commandinterceptors=).
    /// </summary>
    public class ShowCollationInterceptor : BaseCommandInterceptor
    {
        public override bool ExecuteReader(string sql, CommandBehavior behavior, ref MySqlDataReader returnValue)
        {
            if (sql != "SHOW COLLATION")
                return false;

            returnValue = new MySqlCommand("SHOW COLLATION WHERE Id IS NOT NULL", ActiveConnection).ExecuteReader(behavior);
            return true;
        }
    }
}
