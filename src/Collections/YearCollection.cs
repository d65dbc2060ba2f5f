/*
 * A read-only list of year numbers paired with their string form. It spans a window around the
 * current year, by default from five years before to ten after, which gives 16 entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lannera.Afx.Collections {
	public class YearCollection : ReadOnlyCollection<KeyValuePair<int, string>> {

		public YearCollection()
			: this(-5, 10) {
		}

		public YearCollection(int minusCurrent, int plusCurrent)
			: base(CreateList(minusCurrent, plusCurrent)) {
		}

		private static List<KeyValuePair<int, string>> CreateList(int beforeCurrent, int afterCurrent) {
			// Both offsets are added to today's year, so a negative first argument reaches back.
			// If start exceeds end, the list comes out empty.
			int start = DateTime.Today.Year + beforeCurrent;
			int end = DateTime.Today.Year + afterCurrent;

			List<KeyValuePair<int, string>> years = new List<KeyValuePair<int, string>>();

			for (int i = start; i <= end; i++) {
				years.Add(new KeyValuePair<int, string>(i, i.ToString()));
			}

			return years;
		}
	}
}
