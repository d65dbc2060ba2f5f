/*
 * Adds a bulk AddRange to the framework's generic observable collection. Items are added one at a
 * time while a flag mutes notifications, and a single Reset is raised at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Lannera.Afx.Collections {
	public class TrulyObservableCollection<T> : ObservableCollection<T> {

		private bool _suppressOnCollectionChanged;

		public TrulyObservableCollection() {

		}

		public TrulyObservableCollection(IEnumerable<T> items) {
			AddRange(items);
		}

		public void AddRange(IEnumerable<T> items) {
			if (items == null) {
				throw new ArgumentNullException("items");
			}

			// Empty input returns here, before the flag is set, so no event is raised.
			if (!items.Any()) {
				return;
			}

			try {
				_suppressOnCollectionChanged = true;

				foreach (T item in items) {
					Add(item);
				}
			}
			finally {
				// Running in finally clears the flag and raises Reset even if an Add throws, so
				// listeners still resync with the items added so far.
				_suppressOnCollectionChanged = false;
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
			if (!_suppressOnCollectionChanged) {
				base.OnCollectionChanged(e);
			}
		}
	}
}
