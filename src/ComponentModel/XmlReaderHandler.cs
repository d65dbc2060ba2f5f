/*
 * Delegate that maps an XML reader to a result of type T.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Xml;

namespace Lannera.Afx.ComponentModel {
	public delegate T XmlReaderHandler<out T>(XmlReader reader);
}
