/*
 * Delegate that maps an open SQL data reader to a result of type T.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace Lannera.Afx.ComponentModel {
	public delegate T DataReaderHandler<out T>(SqlDataReader reader);
}
