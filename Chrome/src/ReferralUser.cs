/*
 * Wraps a referred person's name in trimmed and lowercased forms and resolves their email through
 * the stored recipient.
 */
using System;
using JalveTix.MAPI;
using JalveTix.Objects;
using System.Windows.Forms;

namespace Chrome
{
	namespace Registration
	{
		/// <summary>
		/// A user that was referred.
		/// </summary>
		public class ReferralUser
		{
			private static char[] junkchars= new char[] { ' ', '\'', '\"' };
			
			public string PrettyName;
			public string NormalizedName;
			public string Name;
			private Recipient recipient;

			public ReferralUser( string name, Recipient recipient )
			{
				this.recipient = recipient;
				Name= name.Trim();
				// Strips spaces and quote marks from both ends, so "'Team Lead'" becomes Team Lead
				// and normalizes to team lead.
				PrettyName= Name.Trim( junkchars );
				NormalizedName= PrettyName.ToLower();
			}

			/// <summary>
			/// Returns this user's email address.
			/// </summary>
			public string Email(NameSpace ns)
			{
				return recipient.GetRealEmailAddress( ns, this.Name );
			}
		}
	}
}
