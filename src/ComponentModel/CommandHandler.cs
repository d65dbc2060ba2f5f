/*
 * Delegate that runs against a SQL command and produces a result of type T.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace Lannera.Afx.ComponentModel {
	public delegate T CommandHandler<out T>(SqlCommand command);
}
