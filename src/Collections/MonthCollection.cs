/*
 * Read-only list pairing month numbers 1 to 12 with their invariant-culture abbreviated names, for
 * example 1 with "Jan".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Lannera.Afx.Collections
{
    public class MonthCollection : ReadOnlyCollection<KeyValuePair<int, string>>
    {
        public MonthCollection() : base(CreateList())
        {
        }

        private static List<KeyValuePair<int, string>> CreateList()
        {
            string[] monthNames = DateTimeFormatInfo.InvariantInfo.AbbreviatedMonthNames;
            var months = new List<KeyValuePair<int, string>>();
            // The invariant array has 13 slots. Stopping at Length - 1 yields twelve pairs, and
            // the key i + 1 makes index 0 month 1.
            for (int i = 0; i < monthNames.Length - 1; i++)
            {
                months.Add(new KeyValuePair<int, string>(i+1, monthNames[i]));
            }
            return months;
        }
    }
}
