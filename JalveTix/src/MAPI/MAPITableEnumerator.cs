/*
 * Reads a folder's contents table through the current MapiLib session in batches of up to 256
 * rows, yielding each raw row as an object[] laid out by the Properties column list. The folder is
 * opened and positioned on the first MoveNext after construction or Reset, and GetMoreRows refills
 * the buffer as it runs out. A non-MinValue filter date adds a folder restriction plus a per-row
 * check that keeps only rows modified after it. Other failures are wrapped in
 * MAPITableEnumeratorException; the folder handle is released on Dispose.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Rennonor.Timers;
using Rennonor.Diagnostics;

namespace JalveTix.MAPI
{
    /// <summary>
    ///	Enumerates a generic MAPI Table using the GetRows() methods in folder interface.
    /// </summary>
	public class MAPITableEnumerator : IEnumerator, IDisposable
	{
		private bool _disposed = false;

        public const int MAXMAPIRowsFetched = 256;
		string				_folderEntryId;
		string              _folderStoreId;
		MapiLib.MapiSession	_mapiSession;
		MapiLib.MapiFolder	_mapiFolder;
		bool				_moreRows;
		int					_curRow;
		object				[] _mapiRows;
		DateTime			_filterDateUtc = DateTime.MinValue;
		object				_current;
		Properties			_props;
        string              _folderName;

        public MAPITableEnumerator(string folderName, string storeId, string entryId, Properties props,DateTime filterUtc)
		{
            _filterDateUtc = filterUtc;
            _props = props;
            _folderName = folderName;
			_folderStoreId = storeId;
			_folderEntryId = entryId;
			_mapiSession = MapiLib.MapiSession.CurrentSession;
			// Construction fails at once when there is no current session.
			if(_mapiSession==null)
				throw new ApplicationException("Could not access MAPI Session");
			Reset();
		}
        #region IDisposable Support

        /// <summary>
        /// Standard dispose method
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Dispose of resources managed and unmanaged.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                this._disposed = true;
                if (disposing)
                {
                }
                if (_mapiFolder != null)
                {
                    _mapiFolder.Dispose();
                    _mapiFolder = null;
                }

			}
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~MAPITableEnumerator()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            lock (this)
            {
                Dispose(false);
            }
        }

        #endregion

		#region IEnumerator Members

		/// <summary>
		/// Only clears Current; the next MoveNext sees null and reopens and repositions the table.
		/// </summary>
		public void Reset() 
		{			
			_current = null;
		}

		public object Current 
		{ 
			get {return _current;} 
		}

		public bool MoveNext()
		{
			try
			{
				// _current is also null after the enumeration has ended, so calling MoveNext again
				// restarts from the first row.
				if(_current == null) {
                    GetMapiTable();
				}
				
				do 
				{
					// When the buffer is used up the next batch is fetched; a null buffer
					// afterwards means the table is done.
					if(_mapiRows == null || _curRow >= _mapiRows.Length) {
						GetMoreRows();
					}
							
					if (_mapiRows == null) 
					{
						_current = null;
						return false;
					}

					object []fields;
                    try
                    {
                        // A row that is not an object[] raises MAPIListException, which the outer
                        // handler rethrows unwrapped.
                        fields = (object[])_mapiRows[_curRow++];
                    }
                    catch (InvalidCastException icex)
                    {
                        string msg = string.Format("InvalidCastException caught in MAPIList. currrow = {0}, count = {1}.  {2}",_curRow, _mapiRows.Length, icex.ToString());
                        Log.Debug(msg);
                        throw new MAPIListException(_folderName, msg, icex);
                    }
					_current = fields;

					// A null row sets Current to null, which ends the loop and the enumeration.
					if(fields != null ) {
						if(_filterDateUtc != DateTime.MinValue) {
							try
							{
								int mti = _props.FindIndex("modificationTime");
								if( fields[mti] != null ) {
									DateTime dt = (DateTime)fields[mti];
									// Rows modified at or before the filter are skipped, e.g. a
									// 10:00 filter drops a 10:00 row and returns a 10:01 one; rows
									// with a null or non-date modification time are skipped too.
									if(dt <= _filterDateUtc) {
										continue;
									}
									else
										return true;
								}
							}
							catch(InvalidCastException)
							{
								Log.Debug("could not access modification date on mapilist item");
							}
						}
						else
							return (_current != null);
					}
				}
				while (_current != null);
				return false;
			}
            catch (MAPIListException )
            {
                throw;
            }
            catch (Exception e)
			{
				// The message becomes "Error getting next item in collection: " followed by the
				// inner message.
				throw new MAPITableEnumeratorException(
					"Error getting next item in collection",_folderName,this,e);
			}
		}

		#endregion

		private void GetMapiTable() 
		{
			_curRow = 0;
			try
			{
				// Reopening disposes the previous folder handle first.
				if (_mapiFolder != null)
					_mapiFolder.Dispose();
				_mapiFolder = _mapiSession.GetFolderFromId(_folderStoreId, _folderEntryId);

				// Rows come back in this column order, which is what lets callers read values by
				// Properties.FindIndex.
				_mapiFolder.Fields = _props.GetProps();
                
				if(_filterDateUtc != DateTime.MinValue) {
					try
					{
						// A failed restriction is only logged; the exact per-row check in MoveNext
						// still applies.
						_mapiFolder.Restrict = Util.BeginningOfMonth(_filterDateUtc);
					}
					catch(Exception e)
					{
						Log.Debug("Error setting restriction: {0}.  Continuing unrestricted", e.ToString());						
					}
				}


				_mapiFolder.GoToFirst();
				_moreRows = true;
				_mapiRows = null;
                _curRow = 0;
			}
			catch(Exception e)
			{
				throw new MAPITableEnumeratorException(
					string.Format("Error getting folder items {0}",e.Message),
					_folderName,this,e);
			}
            // Outside the try, so errors here reach MoveNext's catch and are wrapped there.
            GetMoreRows();
		}

		private void GetMoreRows() 
		{
			_mapiRows = null;
			_curRow = 0;
			
			if (_moreRows) 
			{
				// E.g. 600 rows arrive as batches of 256, 256 and 88; then an empty or null result
				// sets _moreRows to false.
				object rows = _mapiFolder.GetRows(MAXMAPIRowsFetched);
				if (rows != null) 
				{
					_mapiRows = (object[])rows;
					if (_mapiRows.Length == 0) 
					{
						_mapiRows = null;
						_moreRows = false;
					}
				}
				else
					_moreRows = false;
			}
		}
	}





    public class MAPITableEnumeratorException : MAPIListException
    {
        MAPITableEnumerator enumerator;

        /// <summary>
        /// When there is an inner exception, its message is appended after ": ".
        /// </summary>
        public MAPITableEnumeratorException(string msg, string folder, MAPITableEnumerator enumerator, Exception inner)
            : base(folder, inner == null ? msg : string.Format("{0}: {1}", msg, inner.Message), inner)
        {

            this.enumerator = enumerator;
        }
    }

    public class MAPITableChangedException : MAPIListException
    {
        /// <summary>
        /// Uses a fixed message and no inner exception.
        /// </summary>
        public MAPITableChangedException(string folder)
            : base(folder, "Folder contents changed",null)
        {

        }
    }

}
