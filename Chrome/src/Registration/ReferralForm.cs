/*
 * Builds a fixed-size dialog that lists the distinct people found among the sent mail's
 * recipients, lets the user tick them, and on Send mails each ticked person who has an address.
 * Start fills the list, either from OnLoad when autoStart is set or when the caller calls it.
 * buttonSend_Click needs enough ticked items, counts the mails it actually sends, and only then
 * reads and updates the stored RegistrationKey. After one Send the inputs are disabled, so the
 * form cannot send twice.
 */
namespace Chrome.Registration
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using JalveTix.MAPI;
	using Rennonor.Diagnostics;

	/// <summary>
	/// Recommends the product to people the user has sent mail to. The user picks at least
	/// RegistrationInfo.referralsForFreeEval of them and may add a note; each gets a mail sent
	/// through the mail client. When that many were sent, the evaluation starts over, once
	/// (RegistrationKey.AlreadyReferred).
	/// </summary>
	public class ReferralForm : Chrome.UI.ChromeForm
	{
		private bool autoStart;
		private Label labelIntro = new Label();
		private CheckedListBox listPeople = new CheckedListBox();
		private Label labelNote = new Label();
		private TextBox textNote = new TextBox();
		private Label labelStatus = new Label();
		private Button buttonSend = new Button();
		private Button buttonCancel = new Button();

		/// <summary>With autoStart, the people are listed as soon as the form shows; else Start lists them.</summary>
		public ReferralForm(bool autoStart)
		{
			this.autoStart = autoStart;
			Text = "Recommend {0}";
			labelIntro.SetBounds(12, 12, 376, 48);
			labelIntro.Text = string.Format("Pick {0} people you have sent mail to. Each will get a short mail recommending {1}, and your evaluation starts over.",
				RegistrationInfo.referralsForFreeEval, AddIn.Me.Info.Name);
			listPeople.Name = "listPeople";
			listPeople.SetBounds(12, 64, 376, 160);
			listPeople.CheckOnClick = true;
			labelNote.SetBounds(12, 232, 376, 18);
			labelNote.Text = "A note of your own (optional):";
			textNote.SetBounds(12, 252, 376, 48);
			textNote.Multiline = true;
			labelStatus.SetBounds(12, 306, 200, 26);
			buttonSend.Name = "buttonSend";
			buttonSend.SetBounds(220, 306, 80, 26);
			buttonSend.Text = "&Send";
			buttonSend.Click += new EventHandler(buttonSend_Click);
			buttonCancel.SetBounds(308, 306, 80, 26);
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Click += delegate { Close(); };
			Controls.AddRange(new Control[] { labelIntro, listPeople, labelNote, textNote, labelStatus, buttonSend, buttonCancel });
			CancelButton = buttonCancel;
			ClientSize = new Size(400, 344);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
		}

		/// <summary>
		/// Without autoStart nothing fills the list here, so Send would report too few people until
		/// the caller runs Start.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (autoStart)
				Start();
		}

		/// <summary>Lists the people the user has sent mail to, each once, the user left out.</summary>
		public void Start()
		{
			labelStatus.Text = "Looking through your sent mail...";
			listPeople.Items.Clear();
			Hashtable seen = new Hashtable();
			// The seen table is keyed by name; the user's own name goes in first, lowercased,
			// before any recipient is read.
			seen[AddIn.Me.NameSpace.CurrentUserName.ToLower()] = true;
			// A failure part way through is logged and shown, and the people added before it stay
			// in the list.
			try
			{
				foreach (Recipient recipient in new SentItemRecipients(AddIn.Me.NameSpace))
					foreach (string name in recipient.Name.Split(';'))
					{
						if (name.Trim().Length == 0)
							continue;
						ReferralUser user = new ReferralUser(name, recipient);
						if (seen.Contains(user.NormalizedName))
							continue;
						seen[user.NormalizedName] = true;
						listPeople.Items.Add(new Person(user));
					}
				labelStatus.Text = "";
			}
			catch (Exception x)
			{
				Log.Error(x, "Could not list the sent mail's recipients");
				labelStatus.Text = "Your sent mail could not be read.";
			}
		}

		/// <summary>A ReferralUser as the list shows it.</summary>
		private class Person
		{
			/// <summary>
			/// CheckedListBox shows each item through ToString, so wrapping the user lets the list
			/// display PrettyName while the user stays reachable at send time.
			/// </summary>
			internal readonly ReferralUser User;
			internal Person(ReferralUser user) { User = user; }
			public override string ToString() { return User.PrettyName; }
		}

		private void buttonSend_Click(object sender, EventArgs e)
		{
			// This counts ticked items, not addresses, so fewer mails than this may still go out.
			if (listPeople.CheckedItems.Count < RegistrationInfo.referralsForFreeEval)
			{
				labelStatus.Text = string.Format("Please pick {0} people.", RegistrationInfo.referralsForFreeEval);
				return;
			}
			int sent = 0;
			foreach (Person person in listPeople.CheckedItems)
			{
				string email = person.User.Email(AddIn.Me.NameSpace);
				// An address in angle brackets gets the name in front: PrettyName "Ann" and
				// "<ann@x>" give "Ann <ann@x>". Any other address is used as it is, and a null one
				// stays null.
				string to = email != null && email.StartsWith("<") ? person.User.PrettyName + " " + email : email;
				if (to == null || to.Length == 0)
					continue;
				string body = string.Format("Hi {0},\r\n\r\nI have been using {1} to search my mail, and thought you might like it too: {2}\r\n\r\n{3}",
					person.User.PrettyName, AddIn.Me.Info.Name, AddIn.Me.Info.HttpProductUrl, textNote.Text);
				JalveTix.Objects.MailItem.SendMapi(AddIn.Me.Application, to, "Have a look at " + AddIn.Me.Info.Name, body, null);
				sent++;
			}
			Log.Info("Sent {0} referrals", sent);
			RegistrationKey key = RegistrationKey.Load();
			string thanks = "Thank you for recommending " + AddIn.Me.Info.Name + "!";
			// Only mails actually sent count toward the threshold, and the restart happens only
			// while AlreadyReferred is empty.
			if (sent >= RegistrationInfo.referralsForFreeEval && (key.AlreadyReferred == null || key.AlreadyReferred.Length == 0))
			{
				key.AlreadyReferred = DateTime.Now.ToString("s");
				key.StartEval(true);
				thanks += " Your evaluation starts over today.";
			}
			else if (sent >= RegistrationInfo.referralsForFreeEval)
				thanks += " Your evaluation was extended for a recommendation before, so it stays as it is.";
			else
				thanks = "Not enough of the people picked have an address; nothing was extended.";
			labelIntro.Text = thanks;
			labelStatus.Text = sent + " sent";
			// With these disabled the form cannot send again; Cancel, renamed Close, is left as
			// the only way out.
			listPeople.Enabled = textNote.Enabled = buttonSend.Enabled = false;
			buttonCancel.Text = "Close";
		}
	}
}
