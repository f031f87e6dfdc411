namespace Rennonor.Forms {
	using System;
	using System.Security.Permissions;
	using System.Windows.Forms;
	using Debug = System.Diagnostics.Debug;

	/// <summary>
	/// The MRU ComboBox is a custom combobox which can only be sorted manually 
	/// (i.e. by adding items to the list when this control is validated)
	/// </summary>
	public class MruComboBox : ComboBox {
		private bool ignoreAutoComplete;

		#region Constructors
		public MruComboBox()
			: this(10) {
		} //constructor - MruComboBox

		/// <summary>
		/// Capacity is set before any item exists, so the first Trim has nothing to remove.
		/// </summary>
		public MruComboBox(int capacity) {
			Capacity = capacity;
			base.Sorted = false;
		} //constructor - MruComboBox
		#endregion

		#region Public Properties
		//Sorted - always set to false, do not allow sorting
		public new bool Sorted {
			get {
				return base.Sorted;
			}
			// A false value is accepted but not stored. A true value throws at run time and is
			// silently dropped in the designer.
			set {
				if (!DesignMode){
					if (value )
						throw new ArgumentOutOfRangeException("Sorted", value, "this control cannot be sorted");
				}
			}
		} //property - Sorted

		private int capacity = 10;
		public int Capacity {
			get {
				return capacity;
			}
			// Trims at once. A capacity of zero empties the list.
			set {
				capacity = value;
				Trim();
			}
		} //property - Capacity
		#endregion

		#region Event Processing
		//OnValidated - when the control has been validated, we want
		//to prepend the given text unless it already exists in the list. 
		//We then trim the list, without re-sorting it
		protected override void OnValidated(EventArgs e) {
			base.OnValidated (e); 

			// The match is exact and case-sensitive. An existing entry is not moved to the top,
			// and new entries push the oldest off the bottom.
			if ( !DesignMode && Text.Length > 0 && !Items.Contains(Text) ) {
				Items.Insert(0, Text); //put at top, and do not re-sort
				Trim();
			}//if text not in items list
		}//method - OnValidated
			
		//OnKeyUp - we want to do our own auto-complete
		//which doesn't try to re-sort the items....
		protected override void OnKeyUp(KeyEventArgs e) {
			base.OnKeyUp (e);

			// Completes only when the selection runs to the end of the text. The typed prefix is
			// everything before the selection.
			if ( !ignoreAutoComplete && 
					!DroppedDown &&
					!DesignMode &&
					SelectionStart > 0 && 
					SelectionStart + SelectionLength == Text.Length ) {

				string prefix = Text.Substring(0, SelectionStart);

				// Every item must be a string or this cast throws. The first match wins, which is
				// the most recently added entry. Example: typing "ap" with "apple" listed shows
				// "apple" with "ple" selected.
				foreach ( string s in Items ) {
					if ( s.StartsWith(prefix) ) {
						int start = prefix.Length;

						//show the match....
						ignoreAutoComplete = true;
						Text = s;
						Debug.WriteLine(string.Format("changed text from {0} to {1} ({2},{3})",
							prefix,
							s,
							start,
							s.Length-start ));
						SelectionStart = start;
						SelectionLength = s.Length - start;
						break;
					}//if match found for autosuggest
				}//foreach item
			}//if valid input conditions
			ignoreAutoComplete =false;
		}//method - OnKeyUp
		
		//OnKeyDown - detect if we should ignore auto-complete or not....
		protected override void OnKeyDown(KeyEventArgs e) {
			// Editing and navigation keys turn completion off until the matching key-up. Without
			// this, Backspace would complete the removed text straight back.
			switch (e.KeyCode){
				case Keys.Back:
				case Keys.Home:
				case Keys.End:
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.Insert:
				case Keys.Delete:
					ignoreAutoComplete = true;
					break;
			}//switch
			base.OnKeyDown (e);
		} //method - OnKeyDown
		#endregion

		#region private void Trim()
		//Trim - remove items from the list so that  we never have more than Capacity items
		private void Trim() {
			while ( Items.Count > Capacity )
				Items.RemoveAt(Items.Count-1);
		} //method - Trim
		#endregion
	} //class - MruComboBox
} // namespace Rennonor.Forms
