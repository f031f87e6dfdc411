/*
 * Keeps a strongly typed list of IndexerTask objects on top of CollectionBase. The typed members
 * forward to the inner List, and the overridden hooks reject any value that is not an IndexerTask,
 * null included, before an insert, replacement or removal takes effect.
 */
using System;
using System.Collections.Generic;

using System.Collections;
using Rennonor;

using JalveTix;
using Chrome.Indexing;



namespace Chrome.Indexing
{
    public class IndexerTaskCollection : System.Collections.CollectionBase
    {
        #region Constructors and Destructor Implementations

        public IndexerTaskCollection()
            : base()
        {

        }
        #endregion
        #region Implementations of IndexerTaskCollection_Public Methods
        /// <summary>
        /// The getter casts the stored object back. The setter goes through List, so the new value
        /// is checked before it replaces the old one.
        /// </summary>
        public IndexerTask this[int index]
        {
            get
            {
                return (IndexerTask)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Returns the zero-based position of the added task, for example 0 for the first.
        /// </summary>
        public int Add(IndexerTask value)
        {
            return List.Add(value);
        }

        public int IndexOf(IndexerTask value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, IndexerTask value)
        {
            List.Insert(index, value);
        }

        public void Remove(IndexerTask value)
        {
            List.Remove(value);
        }

        public bool Contains(IndexerTask value)
        {
            return List.Contains(value);
        }

        protected override void OnInsert(int index, object value)
        {
            if (!(value is IndexerTask))
            {
                throw new ArgumentException("value must be of type IndexerTask.", "value");
            }
        }

        protected override void OnRemove(int index, object value)
        {
            if (!(value is IndexerTask))
            {
                throw new ArgumentException("value must be of type IndexerTask.", "value");
            }
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (!(newValue is IndexerTask))
            {
                throw new ArgumentException("newValue must be of type IndexerTask.", "newValue");
            }
        }

        /// <summary>
        /// Runs before each List-based insert, set or remove, so null fails here because `is`
        /// returns false for null.
        /// </summary>
        protected override void OnValidate(object value)
        {
            if (!(value is IndexerTask))
            {
                throw new ArgumentException("value must be of type IndexerTask.");
            }
        }
        #endregion
    }
 
   
    
}
