/*
 * Read-only list of day numbers 1 through 31, each paired with its own number as text, built by a
 * static helper when an instance is created.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lannera.Afx.Collections
{
    public class DayCollection : ReadOnlyCollection<KeyValuePair<int, string>>
    {
        public DayCollection() : base(CreateList())
        {
        }

        private static List<KeyValuePair<int, string>> CreateList()
        {
            var days = new List<KeyValuePair<int, string>>();
            // Always runs to 31, because no month or year is consulted.
            for (int i = 1; i <= 31; i++)
            {
                days.Add(new KeyValuePair<int, string>(i, i.ToString()));
            }
            return days;
        }
    }
}
