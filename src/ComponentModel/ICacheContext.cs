/*
 * Key-value cache contract in which each Set carries an expiry given in minutes.
 */
namespace Lannera.Afx.ComponentModel {
	public interface ICacheContext {
		object Get(string key);
		void Set(string key, object value, int cacheDurationMinutes);
		void Remove(string key);
		void Clear();
	}
}
