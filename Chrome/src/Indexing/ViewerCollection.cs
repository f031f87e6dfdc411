/*
 * Keeps an ordered, index-addressable list of IViewer objects on top of CollectionBase. Its List
 * property sends every add, insert, set and remove through the overridden hooks. Anything that is
 * not an IViewer, null included, is refused with an ArgumentException before the inner list
 * changes.
 */
namespace Chrome.Indexing
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Win32;


    public class ViewerCollection : System.Collections.CollectionBase
    {
        public ViewerCollection()
        {
        }

        public IViewer this[int index]
        {
            get
            {
                // The cast holds for stored items because every write path runs OnValidate first.
                return (IViewer)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        public int Add(IViewer value)
        {
            // Returns the new item's zero-based position; adding to a collection of two items
            // gives 2.
            return List.Add(value);
        }

        public int IndexOf(IViewer value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, IViewer value)
        {
            List.Insert(index, value);
        }

        public void Remove(IViewer value)
        {
            // CollectionBase throws ArgumentException when the value is not in the list.
            List.Remove(value);
        }

        public bool Contains(IViewer value)
        {
            return List.Contains(value);
        }

        protected override void OnInsert(int index, Object value)
        {
            if (!(value is IViewer))
            {
                throw new ArgumentException("value must be of type IViewer.", "value");
            }
            base.OnInsert(index, value);
        }

        protected override void OnRemove(int index, Object value)
        {
            if (!(value is IViewer))
            {
                throw new ArgumentException("value must be of type IViewer.", "value");
            }
            base.OnRemove(index, value);
        }

        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            if (!(newValue is IViewer))
            {
                throw new ArgumentException("newValue must be of type IViewer.", "newValue");
            }
            base.OnSet(index, oldValue, newValue);
        }

        /// <summary>
        /// Runs before OnInsert, OnSet and OnRemove; the is test is false for null, so null entries
        /// stop here.
        /// </summary>
        protected override void OnValidate(Object value)
        {
            if (!(value is IViewer))
            {
                throw new ArgumentException("value must be of type IViewer.");
            }
            base.OnValidate(value);
        }
    }
}
