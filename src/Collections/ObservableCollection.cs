/*
 * A non-generic collection that keeps its items in a private list of objects and reports changes
 * through CollectionChanged. Enumeration, Count and CopyTo read straight from that list. AddRange
 * and Clear each raise a single Reset notification instead of per-item events. Subclasses can
 * intercept every notification by overriding OnCollectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Lannera.Afx.Collections {
	public class ObservableCollection : ICollection, INotifyCollectionChanged {

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		private readonly List<object> _contents = new List<object>();

		public ObservableCollection() {

		}

		public ObservableCollection(IEnumerable collection) {
			AddRange(collection);
		}

		public IEnumerator GetEnumerator() {
			return _contents.GetEnumerator();
		}

		/// <summary>
		/// Items land in consecutive array slots from index onward, so three items copied at index
		/// 2 fill slots 2, 3 and 4.
		/// </summary>
		public void CopyTo(Array array, int index) {
			int j = index;

			// Copy the items from current object
			for (int i = 0; i < Count; i++) {
				array.SetValue(_contents[i], j);
				j = j + 1;
			}
		}

		public int Count {
			get {
				return _contents.Count;
			}
		}

		public bool IsSynchronized {
			get {
				return false;
			}
		}

		public object SyncRoot {
			get {
				return this;
			}
		}

		public void AddRange(IEnumerable collection) {
			_contents.AddRange(collection.Cast<object>());
			// No count check comes first, so Reset is raised even when the input is empty.
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public void Clear() {
			_contents.Clear();
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
			if (CollectionChanged != null) {
				CollectionChanged(this, e);
			}
		}

	}
}
