/*
 * Asks the user to buy the product or refer friends, using the current registration state and
 * search statistics. The constructor picks one of two messages by whether the grace period has
 * ended and fills the placeholders in the designer texts. On submit each checked box acts on its
 * own, then the dialog closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Chrome.UI;
using Chrome.Search;

namespace Chrome {
namespace Registration
	{
		/// <summary>
		/// This is displayed when the user has completed the trial period
		/// </summary>
public class RegistrationAsk : ChromeForm
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button buttonSubmit;
		private System.Windows.Forms.CheckBox checkBoxBuyNow;
		private System.Windows.Forms.CheckBox checkBoxRecommend;
		private System.Windows.Forms.Label labelMessage;
		private System.ComponentModel.Container components = null;

		#region Contstructor and Destructor
		
		public RegistrationAsk()
		{
			InitializeComponent();
			this.panel1.BackgroundImage = new Bitmap(typeof(RegistrationAsk), "lookoutlogo.jpg");
			this.StartPosition = FormStartPosition.CenterScreen;
			
			string s;
			RegistrationInfo reg= AddIn.Me.Registration;
			SearchStats ss= SearchStats.Read();
			
// After the grace period the text leaves out the days left; otherwise it shows EvalDaysLeft. Both
// offer an extension of evaluationDays + gracePeriodDays, 14 + 7 = 21 days, for 5 referrals.
if ( reg.IsGracePeriodOver || false )
{
			s= string.Format("Hi! Thank you for using {0}.  Unfortunately, your evaluation period is over.  During the evaluation, you have conducted {1} searches!"
			 + "\n\nAt this time we need you to purchase the product in order to continuing using it.  "
			 + "Or, if you prefer, you can just recommend the product to {2} friends and I will extend your evaluation for another {3} days.\n\nWhat would you like to do?", 
			 AddIn.Me.Info.Name, ss.Searches, RegistrationInfo.referralsForFreeEval, RegistrationInfo.evaluationDays + RegistrationInfo.gracePeriodDays );
}
else
{
			s= string.Format("Hi! Thank you for using {0}.  You have {1} days remaining in your evaluation period.  So far, you have conducted {2} searches!"
			 + "\n\nWould you like to purchase {0} now?  Or, if you prefer, you can just recommend the product to {3} friends and I will extend your evaluation for another {4} days.\n\nWhat would you like to do?", 
			 AddIn.Me.Info.Name, reg.EvalDaysLeft, ss.Searches, RegistrationInfo.referralsForFreeEval, RegistrationInfo.evaluationDays + RegistrationInfo.gracePeriodDays, ss.Searches );
}
			
			this.labelMessage.Text= s;
			// Fills the designer text Buy {0} ({1}); the braces are gone afterwards, so formatting
			// again would change nothing.
			this.checkBoxBuyNow.Text= string.Format( this.checkBoxBuyNow.Text, AddIn.Me.Info.Name, "Its really cheap!" );
			this.checkBoxRecommend.Text= string.Format( this.checkBoxRecommend.Text, AddIn.Me.Info.Name, RegistrationInfo.referralsForFreeEval );
			
			this.buttonSubmit.Click += new EventHandler(buttonSubmit_Click);
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelMessage = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.buttonSubmit = new System.Windows.Forms.Button();
			this.checkBoxBuyNow = new System.Windows.Forms.CheckBox();
			this.checkBoxRecommend = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// labelMessage
			// 
			this.labelMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelMessage.Location = new System.Drawing.Point(8, 96);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(326, 128);
			this.labelMessage.TabIndex = 0;
			this.labelMessage.Text = "TEXT";
			// 
			// panel1
			// 
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(350, 88);
			this.panel1.TabIndex = 4;
			// 
			// buttonSubmit
			// 
			this.buttonSubmit.Location = new System.Drawing.Point(96, 272);
			this.buttonSubmit.Name = "buttonSubmit";
			this.buttonSubmit.Size = new System.Drawing.Size(152, 23);
			this.buttonSubmit.TabIndex = 7;
			this.buttonSubmit.Text = "Take care of this now!";
			// 
			// checkBoxBuyNow
			// 
			this.checkBoxBuyNow.Location = new System.Drawing.Point(64, 224);
			this.checkBoxBuyNow.Name = "checkBoxBuyNow";
			this.checkBoxBuyNow.Size = new System.Drawing.Size(240, 32);
			this.checkBoxBuyNow.TabIndex = 8;
			this.checkBoxBuyNow.Text = "Buy {0} ({1})";
			// 
			// checkBoxRecommend
			// 
			this.checkBoxRecommend.Location = new System.Drawing.Point(64, 248);
			this.checkBoxRecommend.Name = "checkBoxRecommend";
			this.checkBoxRecommend.Size = new System.Drawing.Size(240, 24);
			this.checkBoxRecommend.TabIndex = 9;
			this.checkBoxRecommend.Text = "Recommend {0} to {1} other users ";
			// 
			// RegistrationAsk
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(342, 302);
			this.Controls.Add(this.checkBoxRecommend);
			this.Controls.Add(this.checkBoxBuyNow);
			this.Controls.Add(this.buttonSubmit);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.labelMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "RegistrationAsk";
			this.Text = "Please Register this copy of {0}!";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The button has been clicked. Check to see which checkboxes are checked
		/// </summary>
		private void buttonSubmit_Click(object sender, System.EventArgs e)
		{
			// The boxes are checked separately, so checking both opens the registration form and
			// the referral form; Register opens nothing if its form is already open.
			if ( this.checkBoxBuyNow.Checked )
			{
				RegistrationInfo reg= AddIn.Me.Registration;
				reg.Register();
			}
			if ( this.checkBoxRecommend.Checked )
			{
				// Referrals go ahead only when AddIn.Me.NameSpace is not offline.
				if ( !AddIn.Me.NameSpace.Offline )
				{
					// Each submit builds a new referral form, apart from the cached one from
					// RegistrationInfo.GetReferralForm.
					ReferralForm rf= new ReferralForm(false);
					rf.Show();
					rf.Start();
				}
				else
					MessageBox.Show( string.Format("Sorry, you can only refer {0} when you are online.  Please try again later.", AddIn.Me.Info.Name) );
			}
		
			// Runs even when no box is checked; closing fires Closed, which clears
			// RegistrationInfo's cached ask form so a later request builds a new one.
			this.Close();
		}
}
}
}
