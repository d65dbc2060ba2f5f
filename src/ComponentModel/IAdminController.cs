/*
 * Contract for fetching a list from named arguments, a single item by id, and lookup data.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq.Expressions;

namespace Lannera.Afx.ComponentModel {
	public interface IAdminController {
		IEnumerable<object> GetDataList(Dictionary<string,object> args);
		object GetById(object id);
		object GetLookups();
	}
}
