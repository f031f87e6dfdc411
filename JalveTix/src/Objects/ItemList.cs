/*
 * Presents an Outlook Items collection as a .NET ICollection whose enumeration yields Item
 * wrappers. With Filter set, enumeration walks the collection through Find and FindNext; otherwise
 * it uses GetFirst and GetNext. The cursor lives in the shared Items object and not in the
 * enumerator, so enumerators over the same list are not independent of each other. Every yielded
 * Item is a new wrapper that the list never disposes.
 */
using System;
using System.Collections;
using Microsoft.Office.Interop;
using Outlook = Microsoft.Office.Interop.Outlook;

using Rennonor.Diagnostics;
using Rennonor.Exceptions;
using Rennonor.Interop;

namespace JalveTix.Objects
{
    public class ItemList : COMObject, ICollection
	{
        /// <summary>
        /// A null current value marks "before the first element", so the first MoveNext starts the
        /// Outlook walk and later calls continue it.
        /// </summary>
        class Enumerator : IEnumerator
        {
            ItemList outer;
            Object current;

            public Enumerator(ItemList outer)
            {
                this.outer = outer;
                Reset();
            }

            public void Reset()
            {
                current = null;
            }

            public object Current
            {
                get { return current; }
            }

            public bool MoveNext()
            {
                Object obj;
                bool hasfilter = (outer.filter != null);
				if (current == null)
                    obj = (hasfilter)? outer.olItems.Find(outer.filter) : outer.olItems.GetFirst();
                else
                    obj = (hasfilter)? outer.olItems.FindNext() : outer.olItems.GetNext();

                if (obj == null)
                    return false;

                // A new wrapper is made for every element; disposing it is left to whoever
                // consumes the enumeration.
                current = new Item(obj);

                return true;
            }
        }

		public ItemList(Outlook.Items olItems) : base(olItems)
		{
		}

		internal Outlook.Items olItems
		{
			get { return (Outlook.Items)comobj; }
		}

        /// <summary>
        /// An empty string is stored as null, so an empty filter means a plain walk over every
        /// item.
        /// </summary>
        private string filter = null;

        public string Filter
        {
            get { return filter; }
            set { filter = (value==String.Empty)? null : value; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// Taken straight from the Outlook collection, so Filter does not change the count.
        /// </summary>
        public int Count
        {
            get { return olItems.Count; }
        }

        /// <summary>
        /// Writes items from index onward in enumeration order, which means Filter applies here
        /// too.
        /// </summary>
        public void CopyTo( Array array, int index )
        {
            foreach (Item item in this)
                array.SetValue(item, index++);
        }

        public object SyncRoot
        {
            get { return olItems; }
        }
		
        public IEnumerator GetEnumerator()
		{
            return new Enumerator(this);
		}

		public override string ToString()
		{
            return string.Format("ItemList");
		}
	}
}
