/*
 * Holds ObjectBinding items in list order and syncs them together: SrcToDst and DstToSrc call the
 * same-named method on each binding in turn. Typed members forward to the inner List, whose hooks
 * reject any value that is not an ObjectBinding.
 */
using System;
using System.Collections;

namespace Rennonor.Forms
{
	public class ObjectBindingCollection : CollectionBase
	{
		public void SrcToDst()
		{
			// An exception from one binding ends the loop, so later bindings are left unsynced.
			foreach (ObjectBinding b in List) b.SrcToDst();
		}

		public void DstToSrc()
		{
			foreach (ObjectBinding b in List) b.DstToSrc();
		}

		public ObjectBinding this[int index]
		{
			get { return (ObjectBinding) List[index]; }
			set { List[index] = value; }
		}

		public int Add(ObjectBinding value)
		{
			return List.Add(value);
		}

		public int IndexOf(ObjectBinding value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, ObjectBinding value)
		{
			List.Insert(index, value);
		}

		public void Remove(ObjectBinding value)
		{
			List.Remove(value);
		}

		public bool Contains(ObjectBinding value)
		{
			return List.Contains(value);
		}

		protected override void OnInsert(int index, object value)
		{
			if (!(value is ObjectBinding))
				throw new ArgumentException("value must be of type ObjectBinding.", "value");
		}

		protected override void OnRemove(int index, object value)
		{
			if (!(value is ObjectBinding))
				throw new ArgumentException("value must be of type ObjectBinding.", "value");
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is ObjectBinding))
				throw new ArgumentException("newValue must be of type ObjectBinding.", "newValue");
		}

		/// <summary>
		/// CollectionBase runs this before Add, Insert, Remove and the indexer setter change the
		/// list, so a wrong type throws before anything moves.
		/// </summary>
		protected override void OnValidate(object value)
		{
			if (!(value is ObjectBinding))
				throw new ArgumentException("value must be of type ObjectBinding.");
		}
	}
}
