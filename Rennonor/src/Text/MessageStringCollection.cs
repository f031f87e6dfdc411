using System;
using System.Collections;

namespace Rennonor.Text
{
	/// <summary>
	///Typed collection of MessageStrings.
	/// This class is suitable for use as a 
	///<see cref="System.Windows.Forms.BindingSource.DataSource"/>.
	/// </summary>
	public class MessageStringCollection : CollectionBase
	{
		/// <summary>
		/// Initializes a new instance of the MessageStringCollection class, which is empty.
		/// </summary>
		public MessageStringCollection()
		{
		}

		/// <summary>
		/// Gets or sets the <see cref="MessageString"/> at the specific index.
		/// </summary>
		/// <value>
		/// The <see cref="MessageString"/> at the specified index.
		/// </value>
		public MessageString this[int index]
		{
			// The cast holds because every write through List is type-checked by OnValidate and
			// OnSet.
			get { return (MessageString) List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Adds a <see cref="MessageString"/> object with the specified
		/// value to the collection.
		/// </summary>
		/// <param name="value">The string to be added.
		/// </param>
		/// <returns>The position into which the new element was inserted.</returns>
		public int Add(MessageString value)
		{
			// Returns the index the item landed at, which equals Count before the call.
			return List.Add(value);
		}
		
		/// <summary>
		/// Returns the index of the specified <see cref="MessageString"/>
		/// </summary>
		/// <param name="value">The <see cref="MessageString"/>
		/// to locate in the collection
		/// </param>
		/// <returns>The zero-based index of the specified
		/// <see cref="MessageString"/> in the collection, 
		/// or '-1' if not found.</returns>
		public int IndexOf(MessageString value)
		{
			return List.IndexOf(value);
		}
		
		/// <summary>
		/// Insert a <see cref="MessageString"/> into the collection at the
		/// specified index.
		/// </summary>
		/// <param name="index">The index of the insertion point</param>
		/// <param name="value">The <see cref="MessageString"/> element to insert.</param>
		public void Insert(int index, MessageString value)
		{
			List.Insert(index, value);
		}
		
		/// <summary>
		/// Remove a <see cref="MessageString"/> from the collection.
		/// </summary>
		/// <param name="value">The <see cref="MessageString"/> element to remove.</param>
		public void Remove(MessageString value)
		{
			// CollectionBase throws ArgumentException when value is not in the collection, so
			// callers should check Contains first if absence is possible.
			List.Remove(value);
		}
		
		/// <summary>
		/// Finds out if the specified <see cref="MessageString"/> instance
		/// is a member of the collection.
		/// </summary>
		/// <param name="value">The <see cref="MessageString"/> to evaluate.</param>
		/// <returns><b>true</b> if <i>value</i> is found in the collection,
		/// or <b>false</b> if it not found.</returns>
		public bool Contains(MessageString value)
		{
			// Matching goes through Equals, as IndexOf and Remove do.
			return List.Contains(value);
		}
		
		/// <summary>
 		/// Performs additional custom processes before inserting a new element
		/// into the CollectionBase instance.
		///</summary>
		/// <param name="index">The zero-based index at which to insert value.</param>
		/// <param name="value">The new value of the element at index.</param>
		protected override void OnInsert(int index, object value)
		{
			// Runs after OnValidate has accepted value and before the element is stored, so
			// throwing here leaves the list unchanged.
			if (!(value is MessageString))
				throw new ArgumentException("value must be of type MessageString.", "value");
		}
		
		/// <summary>
		/// Performs additional custom processes when removing an element
		/// from the CollectionBase instance.
		/// </summary>
		/// <param name="index">The zero-based index at which value can be found.</param>
		/// <param name="value">The value of the element to remove from index.</param>
		protected override void OnRemove(int index, object value)
		{
			if (!(value is MessageString))
				throw new ArgumentException("value must be of type MessageString.", "value");
		}
		
		/// <summary>
		/// Performs additional custom processes when setting a value
		/// in the CollectionBase instance.
		/// </summary>
		/// <param name="index">The zero-based index at which oldValue can be found.</param>
		/// <param name="oldValue">The value to replace with newValue.</param>
		/// <param name="newValue">The new value of the element at index.</param>
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is MessageString))
				throw new ArgumentException("newValue must be of type MessageString.", "newValue");
		}
		
		/// <summary>
		/// Performs additional custom processes when validating a value.
		/// </summary>
		/// <param name="value">The <see cref="object"/> to validate.
		/// </param>
		/// <exception cref="System.ArgumentException">
		/// value parameter is not from type <see cref="MessageString"/>.
		/// </exception>
		protected override void OnValidate(Object value)
		{
			// CollectionBase calls OnValidate before every insert, set and remove made through
			// List, so this check keeps the list to MessageString items. Null also fails the type
			// test and raises ArgumentException here, not ArgumentNullException.
			if (!(value is MessageString))
				throw new ArgumentException("value must be of type MessageString.");
		}
	}
}
