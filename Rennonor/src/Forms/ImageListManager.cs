/*
 * Maps caller-chosen keys to image positions in an ImageList, adding images at the end and
 * recording where each one lands. Unknown keys give -1, and a duplicate key throws before anything
 * is added.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace Rennonor.Forms
{
	public class ImageListManager
	{
		private ImageList m_ImageList;
		private Hashtable m_ImageKeyTable;

		public ImageListManager( ImageList imagelist )
		{
			m_ImageKeyTable = new Hashtable();
			m_ImageList = imagelist;
		}

		public int IndexOf( object key )
		{
			object index = m_ImageKeyTable[key];
			if ( index != null ) return (int) index;
			return -1;
		}

		public int Add( object key, Image image )
		{
			if ( m_ImageKeyTable.Contains( key ) ) throw new ImageListManagerException("attempt to add duplicate image key=" + key.ToString() );
			// The count before adding is the new image's index, e.g. 3 images means the new one is
			// at 3.
			int index = m_ImageList.Images.Count;
			m_ImageList.Images.Add( image );
			m_ImageKeyTable[key] = index;
			return index;
		}

		public int Add( object key, System.Drawing.Icon icon )
		{
			Bitmap bitmap = icon.ToBitmap();
			bitmap.MakeTransparent();
			return Add( key, bitmap );
		}
	}
}
