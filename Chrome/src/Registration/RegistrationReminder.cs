/*
 * Shows a pop-up telling the user how many evaluation days remain, and on a button click opens the
 * registration form and closes itself. The constructor builds the controls first, then replaces
 * their placeholder texts and wires the click handler.
 */
namespace Chrome.Registration {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Chrome.UI;
    using Rennonor.Diagnostics;

    /// <summary>
    /// Pop-up shown near the end of the evaluation, offering to open the registration form.
    /// </summary>
    public class RegistrationReminder : Rennonor.Forms.NotifyForm 
    {
        internal System.Windows.Forms.Label labelMessage;
        internal System.Windows.Forms.Button button;
        internal System.Windows.Forms.Label labelTitle;

        private System.ComponentModel.IContainer components = null;

        public RegistrationReminder() {
            // This must run first: it creates the labels and button that the following lines fill
            // in, which are null before it.
            InitializeComponent();

            // The image is read as an embedded resource located through the UpdateNotifyForm
            // type's assembly and namespace.
            this.BackgroundImage = new Bitmap(typeof(UpdateNotifyForm), "reminder.jpg");
            labelTitle.Text = "Evaluation Ending";
            RegistrationInfo info = AddIn.Me.Registration;
            // The last argument handles the plural: 1 day left gives "1 day", while 3 or 0 give "3
            // days" and "0 days".
            labelMessage.Text = string.Format("Hi.  This is {0}.  Really sorry" +
                " to bug you, but your evaluation period is ending in {1} day{2}.  Would"  +
                " you like to fix this now?", AddIn.Me.Info.Name, info.EvalDaysLeft, info.EvalDaysLeft == 1 ? "" : "s");
            button.Text = "Register";
            button.Click += new EventHandler(button_Click);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing ) {
                // InitializeComponent never assigns components, so it stays null here and only the
                // base disposal runs.
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.labelMessage = new System.Windows.Forms.Label();
            this.button = new System.Windows.Forms.Button();
            this.labelTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pictureBoxClose
            // 
            this.pictureBoxClose.Location = new System.Drawing.Point(232, 8);
            this.pictureBoxClose.Name = "pictureBoxClose";
            // 
            // labelMessage
            // 
            this.labelMessage.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.labelMessage.BackColor = System.Drawing.Color.Transparent;
            this.labelMessage.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelMessage.Location = new System.Drawing.Point(0, 48);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(256, 112);
            this.labelMessage.TabIndex = 1;
            this.labelMessage.Text = "labelMessage";
            this.labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // button
            // 
            this.button.Location = new System.Drawing.Point(88, 168);
            this.button.Name = "button";
            this.button.Size = new System.Drawing.Size(72, 24);
            this.button.TabIndex = 2;
            this.button.Text = "button";
            // 
            // labelTitle
            // 
            this.labelTitle.BackColor = System.Drawing.Color.Transparent;
            this.labelTitle.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelTitle.Location = new System.Drawing.Point(56, 8);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(168, 32);
            this.labelTitle.TabIndex = 3;
            this.labelTitle.Text = "Title";
            // 
            // RegistrationReminder
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 16);
            this.ClientSize = new System.Drawing.Size(256, 200);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.button);
            this.Controls.Add(this.labelMessage);
            this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.Name = "RegistrationReminder";
            this.Text = "Update Available";
            this.Controls.SetChildIndex(this.panelHeader, 0);
            this.Controls.SetChildIndex(this.labelMessage, 0);
            this.Controls.SetChildIndex(this.button, 0);
            this.Controls.SetChildIndex(this.labelTitle, 0);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The registration form is shown and brought forward before this pop-up closes, so the
        /// user is not left with nothing on screen.
        /// </summary>
        private void button_Click(object sender, EventArgs e) {
            RegistrationAsk regForm = RegistrationInfo.GetRegistrationAskForm;
            regForm.Show();
            regForm.BringToFront();
            this.Close();
        }
    }
}
