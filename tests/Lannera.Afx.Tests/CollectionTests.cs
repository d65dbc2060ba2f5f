/*
 * Checks the fixed lookup lists in Lannera.Afx.Collections (yes/no, days, months, years) and the
 * change events of two observable collections. Each list is read as key/value pairs, and the
 * observable tests record every CollectionChanged action so they can assert that bulk changes
 * surface only as Reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Lannera.Afx.Collections;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void BooleanListIsYesThenNo()
        {
            Assert.Equal(new[] { new KeyValuePair<bool, string>(true, "Yes"), new KeyValuePair<bool, string>(false, "No") },
                new BooleanCollection());
        }

        [Fact]
        public void DaysRunFrom1To31()
        {
            var days = new DayCollection();

            Assert.Equal(Enumerable.Range(1, 31), days.Select(d => d.Key));
            Assert.All(days, d => Assert.Equal(d.Key.ToString(), d.Value));
        }

        [Fact]
        public void MonthsAreTwelveNumberedFromOne()
        {
            var months = new MonthCollection();

            Assert.Equal(12, months.Count);
            Assert.Equal(new KeyValuePair<int, string>(1, "Jan"), months.First());
            Assert.Equal(new KeyValuePair<int, string>(12, "Dec"), months.Last());
        }

        [Fact]
        public void YearsSpanTheCurrentYear()
        {
            int year = DateTime.Today.Year;

            // The default list has 16 keys starting five years before the current year, so it runs
            // from year - 5 up to year + 10.
            Assert.Equal(Enumerable.Range(year - 5, 16), new YearCollection().Select(y => y.Key));
            // With arguments 1 and 1 the test expects exactly one entry, the year after the
            // current one, with its value being that year as text.
            Assert.Equal((year + 1).ToString(), new YearCollection(1, 1).Single().Value);
            // With arguments 1 and 0 the list is expected to be empty.
            Assert.Empty(new YearCollection(1, 0));
        }

        [Fact]
        public void ObservableCollectionRaisesOnlyResets()
        {
            var collection = new ObservableCollection(new[] { "a" });
            var actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action);

            collection.AddRange(new[] { "b", "c" });
            var copy = new object[4];
            // Copying to index 1 of a four-slot array leaves slot 0 null and puts "a", "b", "c"
            // after it.
            collection.CopyTo(copy, 1);
            collection.AddRange(new string[0]);
            collection.Clear();

            Assert.Equal(new object[] { null, "a", "b", "c" }, copy);
            // Three Resets are expected: one for the two-item AddRange, one for the empty AddRange
            // and one for Clear. So on this class even an empty range raises an event.
            Assert.Equal(Enumerable.Repeat(NotifyCollectionChangedAction.Reset, 3), actions);
            Assert.Empty(collection);
        }

        [Fact]
        public void AddRangeRaisesOneReset()
        {
            var collection = new TrulyObservableCollection<int> { 1 };
            var actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action);

            collection.AddRange(new[] { 2, 3 });
            collection.AddRange(new int[0]);

            Assert.Equal(new[] { 1, 2, 3 }, collection);
            // Exactly one Reset is expected here. Unlike ObservableCollection above, the empty
            // AddRange on TrulyObservableCollection raises nothing.
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(actions));
            // A null range is rejected with ArgumentNullException instead of being treated as
            // empty.
            Assert.Throws<ArgumentNullException>(() => collection.AddRange(null));
        }
    }
}
