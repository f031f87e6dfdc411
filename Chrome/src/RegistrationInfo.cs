using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;

using Rennonor.Diagnostics;
using Rennonor.LicenseKeys;
using Rennonor.Security;

using JalveTix;
using JalveTix.MAPI;

using Chrome.Search;

namespace Chrome
{
	namespace Registration
	{
		/// <summary>
		/// Used to keep track of program registration info.
		/// This should be serialized to a file.
		/// </summary>
		public class RegistrationInfo
		{
			/// <summary>
			/// The unique registration id.
			/// </summary>
			public string RegistrationId = "";
			/// <summary>
			/// The registration name.
			/// </summary>
			public string UserName = "";
			/// <summary>
			/// The registration address.
			/// </summary>
			public string UserAddress = "";
			/// <summary>
			/// The registered-for product's name.
			/// </summary>
			public string ProductName = "";
			/// <summary>
			/// The registered-for product's version.
			/// </summary>
			public string ProductVersion = "";
			/// <summary>
			/// The date the product was registered.
			/// </summary>
			public DateTime RegisteredOn = DateTime.MinValue;
			/// <summary>
			/// The product registration key.
			/// </summary>
			public string RegistrationKey = "";
			/// <summary>
			/// The last time we reminded the user to register.
			/// </summary>
			public DateTime LastRegistrationReminder = DateTime.MinValue;

			/// <summary>
			/// How many searches do you get for free?
			/// </summary>
			private const uint freeSearches = 5;
			/// <summary>
			/// How many days does the evaluation last?
			/// </summary>
			internal const int evaluationDays= 14;
			/// <summary>
			/// How many days do you have after the evaluation before the program will shut down (if you are not registered)?
			/// </summary>
			internal const int gracePeriodDays= 7;
			/// <summary>
			/// How many days to wait before remonding again?
			/// </summary>
			internal const int reminderDays= 1;

			/// <summary>
			/// Number of referrals asked for in return for extending the evaluation. It is shown in
			/// the ask form texts.
			/// </summary>
			internal const int referralsForFreeEval = 5;

			/// <summary>
			/// Keeps one registration form per instance. It is cleared in registrationForm_Closed.
			/// </summary>
			private RegistrationForm regForm = null; // so the registration form doesn't get lost

			public RegistrationInfo()
			{}
			
			/// <summary>
			/// Load the registration info from file.
			/// </summary>
			public static RegistrationInfo Load()
			{
				// A file that is missing or fails to deserialize yields null, and a fresh default
				// record is used instead.
				RegistrationInfo ret = (RegistrationInfo) Rennonor.Xml.FastXmlSerializer.Load(RegistrationFile, typeof(RegistrationInfo), Rennonor.Xml.DeserializeErrorStrategy.ReturnNull);

				if (ret==null) ret= new RegistrationInfo();

				// Don't have info, get it!
				if (ret.UserName.Length==0)
				{
					ret.UserName= AddIn.Me.NameSpace.CurrentUserName;
					ret.UserAddress= AddIn.Me.NameSpace.CurrentUserAddress;
					ret.RegistrationId= TripleDes.Encrypt(ret.UserAddress,"REGISTRATION_ID_KEY");
					ret.ProductName= AddIn.Me.Info.Name;
					ret.ProductVersion= AddIn.Me.Info.Version;
				}
				
				return ret;
			}


			/// <summary>
			/// Is the product registered?
			/// </summary>
			public bool IsRegistered
			{
				// Reading this property changes RegistrationKey when it is empty, and Save then
				// persists that value.
				get
				{
					// If it's null then set it to something so it doesn't bomb
					if (RegistrationKey == null || RegistrationKey.Length == 0)
						RegistrationKey = "QUACKQUACK";
					
					if (RegistrationKey == null)
					{
						Log.Debug("Registration key is null!");
						return false;
					}
					else if ( LicenseKey.VerifyCheckSum(RegistrationKey) )
						return true;
					else
						return false;
				}
			}
			
			public string UserGuid
			{
				get
				{
					string key= AddIn.Me.NameSpace.CurrentUserAddress;
					// Recomputed on every read from the current address and never stored. The same
					// address always gives the same hex string.
					MD5Hash hash= new MD5Hash( key );
					return hash.HexString;
				}
			}

			/// <summary>
			/// Is it possible this user used the free searches?
			/// </summary>
			public bool FreeSearchesUsed
			{
				get
				{
					SearchStats ss= SearchStats.Read();
					// This counts sessions, not searches. With freeSearches = 5, the sixth session
					// makes this true.
					return ss.Sessions > RegistrationInfo.freeSearches;
				}
			}

			public bool IsExpired
			{
				get
				{

					if ( IsRegistered )
						return false;
					
					// Without a key file, EvalStartDate is DateTime.MinValue, so the elapsed time
					// is huge and this reports expired at once.
					TimeSpan ts= new TimeSpan( RegistrationInfo.evaluationDays, 0, 0, 0, 0 );
					if ( DateTime.Now - this.EvalStartDate > ts )
						return true; // expired
					return false;
				}
			}

			public bool IsGracePeriodOver
			{
				get
				{
					if ( IsRegistered )
						return false;

					// Evaluation plus grace is 14 + 7 = 21 days from EvalStartDate.
					TimeSpan ts= new TimeSpan( RegistrationInfo.evaluationDays + RegistrationInfo.gracePeriodDays, 0, 0, 0, 0 );
					if ( DateTime.Now - this.EvalStartDate > ts )
						return true;
					return false;
				}
			}

			/// <summary>
			/// When was the eval started?
			/// </summary>
			public DateTime EvalStartDate
			{
				get
				{
					// The key file is loaded again on every read. A missing key gives
					// DateTime.MinValue.
					RegistrationKey rk= Chrome.Registration.RegistrationKey.Load();
					if ( rk != null )
						return rk.EvalStart;
					else
						return DateTime.MinValue;
				}
			}

			/// <summary>
			/// How many more days until the eval is over. Zero means the eval is over.
			/// </summary>
			public int EvalDaysLeft
			{
				get
				{
					// Days are counted to the end of the grace period, not the evaluation. For
					// example, a start 20 days 3 hours ago leaves 0 days 21 hours, and .Days + 1
					// gives 1.
					TimeSpan ts= new TimeSpan( RegistrationInfo.evaluationDays + RegistrationInfo.gracePeriodDays, 0, 0, 0, 0 );
					// Get the date the eval is over
					DateTime evalOverDate= this.EvalStartDate + ts;
					if ( evalOverDate < DateTime.Now )
						return 0;
					else
						return (evalOverDate - DateTime.Now).Days + 1;
				}
			}

			/// <summary>
			/// Save this info to a file.
			/// </summary>
			public void Save( )
			{
				// Create the directory if it's not there
				string dir= Path.GetDirectoryName( RegistrationFile );
				// Create the folder first, because the serializer writes straight to the file
				// path.
				if ( !Directory.Exists( dir ) )
					Directory.CreateDirectory( dir );
					
				Rennonor.Xml.FastXmlSerializer.Save( RegistrationFile, this );
			}

			private static RegistrationAsk AskForm = null;
			private static RegistrationReminder ReminderForm = null;
			private static ReferralForm ReferralForm = null;

			/// <summary>
			/// Show the registration form.
			/// </summary>
			public void Register()
			{
				// While a form is open, further calls do nothing.
				if ( regForm == null )
				{
					this.regForm= new RegistrationForm();
					regForm.Closed += new EventHandler(registrationForm_Closed);
					regForm.Show();
				}
			}

			/// <summary>
			/// Ask the user about registration.
			/// </summary>
			public void Ask()
			{				
// Unregistered, past the free sessions and past 14 days must all hold. Each check reloads files.
if ( !IsRegistered || false )
if ( FreeSearchesUsed || false )
if ( IsExpired || false )
{
				// ensure that we show the message at least a day later
				TimeSpan ts= DateTime.Now - this.LastRegistrationReminder;
				// Reminders come at most once per reminderDays (1 day). The initial
				// LastRegistrationReminder of MinValue makes the first one show immediately.
				TimeSpan mints= new TimeSpan(RegistrationInfo.reminderDays,0,0,0,0);

if ( ts > mints || false )
{
					if ( this.IsGracePeriodOver )
					{
						RegistrationAsk raf= GetRegistrationAskForm;
						raf.Show();
						raf.BringToFront();
					}
					else // user still has in the evaluation period, so just remind them
					{
						RegistrationReminder rr= GetRegistrationReminderForm;
						rr.ShowTime = 60000;
						rr.Show();
						rr.BringToFront();
					}
						
					// reset the counter so it's annoying :)
					this.LastRegistrationReminder= DateTime.Now;
					// probably already did this, but lets just be safe
					Save();
}
}
			}

			/// <summary>
			/// Returns TRUE if the product eval is over.
			/// </summary>
			public bool CheckEvaluationOver()
			{				
				// Unlike Ask, there is no reminder interval here. The ask form is shown on every
				// call once the grace period is over.
				if ( IsRegistered )
					return false;
				
				else if ( !this.FreeSearchesUsed )
					return false;
				// user has burnt their trial, let's see what they want to do
				else if ( this.IsGracePeriodOver )
				{
					RegistrationAsk raf= GetRegistrationAskForm;
					raf.Show();
						
					return true;
				}
				
				return false;
			}

			public static RegistrationAsk GetRegistrationAskForm
			{
				get
				{
					// One form per process. Closing it clears the field, so the next read builds a
					// new form instead of returning a closed one.
					if ( AskForm == null )
					{
						AskForm= new RegistrationAsk();
						AskForm.Closed += new EventHandler(AskForm_Closed);						
					}
					return AskForm;
				}
			}
			
			public static RegistrationReminder GetRegistrationReminderForm
			{
				get
				{
					if ( ReminderForm == null )
					{
						ReminderForm= new RegistrationReminder();
						ReminderForm.Closed += new EventHandler(ReminderForm_Closed);						
					}
					return ReminderForm;
				}
			}

			public static ReferralForm GetReferralForm
			{
				get
				{
					if ( ReferralForm == null )
					{
						ReferralForm= new ReferralForm(true);
						ReferralForm.Closed += new EventHandler(ReferralForm_Closed);
					}
					return ReferralForm;
				}
			}

			static void AskForm_Closed(object sender, EventArgs e) { AskForm= null; }
			static void ReminderForm_Closed(object sender, EventArgs e) { ReminderForm= null; }
			static void ReferralForm_Closed(object sender, EventArgs e) { ReferralForm = null; }

			private static string RegistrationFile
			{
				get
				{
					return AddIn.Me.Options.DataPath( "Registration.xml" );
				}
			}

			private void registrationForm_Closed(object sender, System.EventArgs e)
			{
				regForm= null; // release the form so a new one can be created next time we need it
				
				// After the form closes, the key file's date and key are copied into this record
				// and saved.
				RegistrationKey rk= Chrome.Registration.RegistrationKey.Load();
				this.RegisteredOn= rk.Date;
				this.RegistrationKey= rk.Key;
				this.regForm= null; // Release form, so we can re-register if needed
				Save();
			}
		}
	}
}
