using System;
using System.Collections.Generic;

namespace Player {
	/// <summary>
	/// Queue kept sorted ascending on insert; items that compare equal keep their order of
	/// arrival. Peek on an empty queue gives default (null).
	/// </summary>
	public class PriorityArrayQueue<T> where T : IComparable {
		private readonly List<T> items = new List<T>();

		public void Enqueue( T item ) {
			int index = items.FindIndex( queued => item.CompareTo( queued ) < 0 );
			items.Insert( index < 0 ? items.Count : index, item );
		}

		public T Dequeue() {
			T item = items[0];
			items.RemoveAt( 0 );
			return item;
		}

		public T Peek() {
			return items.Count > 0 ? items[0] : default( T );
		}

		public bool Empty() {
			return items.Count == 0;
		}

		public void Clear() {
			items.Clear();
		}

		public List<T> ToList() {
			return new List<T>( items );
		}
	}

	public class PriorityQueue<T> : PriorityArrayQueue<T> where T : IComparable {
	}
}
