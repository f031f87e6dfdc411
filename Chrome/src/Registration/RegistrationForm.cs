/*
 * Shows the registration dialog, which reports evaluation status, links to the purchase page and
 * takes an email and a two-part license key. The constructor fills the fields from the stored
 * RegistrationKey and from AddIn.Me, and picks its wording by whether the stored key passes its
 * checksum. While the user types, keypressed filters characters, textChanged uppercases the text
 * and rechecks both parts joined, and boxKey1_KeyUp moves on to the second box. OK reloads the
 * stored key, writes the typed key and email into it and saves it; Cancel closes without saving.
 */
namespace Chrome.Registration {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Rennonor.LicenseKeys;
    using System.Diagnostics;

    using Chrome.UI;

    public class RegistrationForm : Chrome.UI.ChromeForm {
        private TextBox emailAddrBox;
        private Label emailLabel;
        private Label regDescription;
        private Label licenseKeyLabel;
        private Button buttonOK;
        private Button cancelButton;

        /// <summary>
        /// Disposed in Dispose when set; InitializeComponent adds nothing to it, so it stays null.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private Label labelTitle;
        private Label labelSuccess;
        private System.Windows.Forms.TextBox boxKey1;
        private System.Windows.Forms.TextBox boxKey2;
        private System.Windows.Forms.PictureBox pictureBoxIcon;
        private System.Windows.Forms.Panel panelStep2;
        private System.Windows.Forms.PictureBox pictureBoxStep2;
        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Panel panelIntro;
        private System.Windows.Forms.Panel panelStep1;
        private System.Windows.Forms.PictureBox pictureBoxStep1;
        private System.Windows.Forms.Label labelStep2Description;
        private System.Windows.Forms.Label labelStep1Description;
        private System.Windows.Forms.LinkLabel linkLabelBuy;

        public RegistrationForm() {
            InitializeComponent();

            // The Bitmap(Type, string) constructor loads an image embedded as a resource in the
            // namespace of RegistrationForm.
            pictureBoxIcon.Image = new Bitmap(typeof(RegistrationForm), "oo-corner.jpg");
            // Clears the designer's sample text so that a missing stored key leaves both boxes
            // empty.
            boxKey1.Text = "";
            boxKey2.Text = "";

            RegistrationInfo regInfo = AddIn.Me.Registration;
            RegistrationKey key = RegistrationKey.Load();
            emailAddrBox.Text = key.EmailAddress;
            // A stored key is split across the two five-character boxes: "ABCDE12345" gives
            // "ABCDE" and "12345", while a shorter key such as "ABC" goes whole into the first
            // box.
            if (key.Key != null && key.Key.Length > 0) {
                if (key.Key.Length < 5) {
                    boxKey1.Text = key.Key.Substring(0, key.Key.Length);
                } else {
                    boxKey1.Text = key.Key.Substring(0, 5);
                    boxKey2.Text = key.Key.Substring(5, key.Key.Length - 5);
                }
            }


            // With no stored email, the current user's address from AddIn.Me.NameSpace is used.
            if (emailAddrBox.Text.Length == 0) {
                emailAddrBox.Text = AddIn.Me.NameSpace.CurrentUserAddress;
            }

            // The designer text "{0} Registration" is a format string, so this formatting works
            // once; run again, it would find no placeholder.
            labelTitle.Text = string.Format(labelTitle.Text, 
                AddIn.Me.Info.Name);
            
            if (!key.IsRegistered) {
                string expiration;
                // An EvalDaysLeft of 0 reads as expired; otherwise 1 gives "will expire in 1 day"
                // and 3 gives "will expire in 3 days".
                if (regInfo.EvalDaysLeft == 0) {
                    expiration = "has expired";
                } else {
                    expiration = string.Format("will expire in {0} day{1}", regInfo.EvalDaysLeft,
                        regInfo.EvalDaysLeft == 1 ? "" : "s");
                }
                regDescription.Text = string.Format("This version of {0} {1}. To get a license key for" + 
                    " {0} and make your copy official, please follow the steps below.", AddIn.Me.Info.Name,
                    expiration);
            } else {
                regDescription.Text = string.Format("Thank you for registering your copy of {0}!", AddIn.Me.Info.Name);
                // With a valid key, the step 2 boxes show the saved key instead of asking for one.
                labelStep2Description.Text = "Your license key information is:";
            }

            pictureBoxStep1.Image = new Bitmap(typeof(RegistrationForm), "bstep1.gif");
            pictureBoxStep2.Image = new Bitmap(typeof(RegistrationForm), "bstep2.gif");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent() {
            this.boxKey1 = new System.Windows.Forms.TextBox();
            this.boxKey2 = new System.Windows.Forms.TextBox();
            this.emailAddrBox = new System.Windows.Forms.TextBox();
            this.emailLabel = new System.Windows.Forms.Label();
            this.licenseKeyLabel = new System.Windows.Forms.Label();
            this.regDescription = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelSuccess = new System.Windows.Forms.Label();
            this.panelStep2 = new System.Windows.Forms.Panel();
            this.labelStep2Description = new System.Windows.Forms.Label();
            this.pictureBoxStep2 = new System.Windows.Forms.PictureBox();
            this.panelHeader = new System.Windows.Forms.Panel();
            this.panelIntro = new System.Windows.Forms.Panel();
            this.panelStep1 = new System.Windows.Forms.Panel();
            this.linkLabelBuy = new System.Windows.Forms.LinkLabel();
            this.labelStep1Description = new System.Windows.Forms.Label();
            this.pictureBoxStep1 = new System.Windows.Forms.PictureBox();
            this.panelStep2.SuspendLayout();
            this.panelHeader.SuspendLayout();
            this.panelIntro.SuspendLayout();
            this.panelStep1.SuspendLayout();
            this.SuspendLayout();
            // 
            // boxKey1
            // 
            this.boxKey1.Location = new System.Drawing.Point(144, 72);
            this.boxKey1.MaxLength = 5;
            this.boxKey1.Name = "boxKey1";
            this.boxKey1.Size = new System.Drawing.Size(64, 20);
            this.boxKey1.TabIndex = 2;
            this.boxKey1.Text = "WWWWW";
            this.boxKey1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.keypressed);
            this.boxKey1.TextChanged += new System.EventHandler(this.textChanged);
            this.boxKey1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.boxKey1_KeyUp);
            // 
            // boxKey2
            // 
            this.boxKey2.Location = new System.Drawing.Point(208, 72);
            this.boxKey2.MaxLength = 5;
            this.boxKey2.Name = "boxKey2";
            this.boxKey2.Size = new System.Drawing.Size(64, 20);
            this.boxKey2.TabIndex = 3;
            this.boxKey2.Text = "WWWWW";
            this.boxKey2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.keypressed);
            this.boxKey2.TextChanged += new System.EventHandler(this.textChanged);
            // 
            // emailAddrBox
            // 
            this.emailAddrBox.Location = new System.Drawing.Point(144, 48);
            this.emailAddrBox.Name = "emailAddrBox";
            this.emailAddrBox.Size = new System.Drawing.Size(160, 20);
            this.emailAddrBox.TabIndex = 1;
            this.emailAddrBox.Text = "user@mail.example";
            // 
            // emailLabel
            // 
            this.emailLabel.Location = new System.Drawing.Point(56, 48);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(88, 23);
            this.emailLabel.TabIndex = 7;
            this.emailLabel.Text = "Email Address";
            // 
            // licenseKeyLabel
            // 
            this.licenseKeyLabel.Location = new System.Drawing.Point(56, 72);
            this.licenseKeyLabel.Name = "licenseKeyLabel";
            this.licenseKeyLabel.Size = new System.Drawing.Size(88, 24);
            this.licenseKeyLabel.TabIndex = 8;
            this.licenseKeyLabel.Text = "License Key";
            // 
            // regDescription
            // 
            this.regDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.regDescription.Location = new System.Drawing.Point(5, 5);
            this.regDescription.Name = "regDescription";
            this.regDescription.Size = new System.Drawing.Size(350, 45);
            this.regDescription.TabIndex = 12;
            this.regDescription.Text = "Thank you for taking the time to register.";
            this.regDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(224, 104);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(56, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.clickedOK);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(296, 104);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(56, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelClick);
            // 
            // pictureBoxIcon
            // 
            this.pictureBoxIcon.BackColor = System.Drawing.Color.White;
            this.pictureBoxIcon.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxIcon.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxIcon.Name = "pictureBoxIcon";
            this.pictureBoxIcon.Size = new System.Drawing.Size(360, 57);
            this.pictureBoxIcon.TabIndex = 15;
            this.pictureBoxIcon.TabStop = false;
            // 
            // labelTitle
            // 
            this.labelTitle.BackColor = System.Drawing.Color.White;
            this.labelTitle.Font = new System.Drawing.Font("Trebuchet MS", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.labelTitle.Location = new System.Drawing.Point(176, 6);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(176, 40);
            this.labelTitle.TabIndex = 16;
            this.labelTitle.Text = "{0} Registration";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelSuccess
            // 
            this.labelSuccess.Location = new System.Drawing.Point(280, 72);
            this.labelSuccess.Name = "labelSuccess";
            this.labelSuccess.Size = new System.Drawing.Size(80, 24);
            this.labelSuccess.TabIndex = 17;
            // 
            // panelStep2
            // 
            this.panelStep2.Controls.Add(this.labelStep2Description);
            this.panelStep2.Controls.Add(this.pictureBoxStep2);
            this.panelStep2.Controls.Add(this.cancelButton);
            this.panelStep2.Controls.Add(this.boxKey1);
            this.panelStep2.Controls.Add(this.boxKey2); 
            this.panelStep2.Controls.Add(this.emailAddrBox);
            this.panelStep2.Controls.Add(this.emailLabel);
            this.panelStep2.Controls.Add(this.licenseKeyLabel);
            this.panelStep2.Controls.Add(this.buttonOK);
            this.panelStep2.Controls.Add(this.labelSuccess);
            this.panelStep2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelStep2.Location = new System.Drawing.Point(0, 206);
            this.panelStep2.Name = "panelStep2";
            this.panelStep2.Size = new System.Drawing.Size(360, 136);
            this.panelStep2.TabIndex = 19;
            // 
            // labelStep2Description
            // 
            this.labelStep2Description.Location = new System.Drawing.Point(56, 8);
            this.labelStep2Description.Name = "labelStep2Description";
            this.labelStep2Description.Size = new System.Drawing.Size(288, 32);
            this.labelStep2Description.TabIndex = 20;
            this.labelStep2Description.Text = "After you have received your license key data, please enter it here:";
            this.labelStep2Description.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBoxStep2
            // 
            this.pictureBoxStep2.Location = new System.Drawing.Point(8, 8);
            this.pictureBoxStep2.Name = "pictureBoxStep2";
            this.pictureBoxStep2.Size = new System.Drawing.Size(40, 40);
            this.pictureBoxStep2.TabIndex = 19;
            this.pictureBoxStep2.TabStop = false;
            // 
            // panelHeader
            // 
            this.panelHeader.Controls.Add(this.labelTitle);
            this.panelHeader.Controls.Add(this.pictureBoxIcon);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(360, 57);
            this.panelHeader.TabIndex = 20;
            // 
            // panelIntro
            // 
            this.panelIntro.Controls.Add(this.regDescription);
            this.panelIntro.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelIntro.DockPadding.All = 5;
            this.panelIntro.Location = new System.Drawing.Point(0, 57);
            this.panelIntro.Name = "panelIntro";
            this.panelIntro.Size = new System.Drawing.Size(360, 55);
            this.panelIntro.TabIndex = 21;
            // 
            // panelStep1
            // 
            this.panelStep1.Controls.Add(this.linkLabelBuy);
            this.panelStep1.Controls.Add(this.labelStep1Description);
            this.panelStep1.Controls.Add(this.pictureBoxStep1);
            this.panelStep1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelStep1.Location = new System.Drawing.Point(0, 112);
            this.panelStep1.Name = "panelStep1";
            this.panelStep1.Size = new System.Drawing.Size(360, 94);
            this.panelStep1.TabIndex = 22;
            // 
            // linkLabelBuy
            // 
            this.linkLabelBuy.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, 
                System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.linkLabelBuy.Location = new System.Drawing.Point(56, 64);
            this.linkLabelBuy.Name = "linkLabelBuy";
            this.linkLabelBuy.Size = new System.Drawing.Size(296, 24);
            this.linkLabelBuy.TabIndex = 22;
            this.linkLabelBuy.TabStop = true;
            this.linkLabelBuy.Text = "Click Here To Get Your Key";
            this.linkLabelBuy.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.linkLabelBuy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkClicked);
            // 
            // labelStep1Description
            // 
            this.labelStep1Description.Location = new System.Drawing.Point(56, 8);
            this.labelStep1Description.Name = "labelStep1Description";
            this.labelStep1Description.Size = new System.Drawing.Size(288, 56);
            this.labelStep1Description.TabIndex = 21;
            this.labelStep1Description.Text = "Click on the link below and follow the instructions.  Once you have your key, ret" + 
                "urn to this form and proceed to Step 2.";
            // 
            // pictureBoxStep1
            // 
            this.pictureBoxStep1.Location = new System.Drawing.Point(8, 8);
            this.pictureBoxStep1.Name = "pictureBoxStep1";
            this.pictureBoxStep1.Size = new System.Drawing.Size(40, 40);
            this.pictureBoxStep1.TabIndex = 20;
            this.pictureBoxStep1.TabStop = false;
            // 
            // RegistrationForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(360, 342);
            this.Controls.Add(this.panelStep1);
            this.Controls.Add(this.panelIntro);
            this.Controls.Add(this.panelHeader);
            this.Controls.Add(this.panelStep2);
            this.Name = "RegistrationForm";
            this.Text = "{0} Registration";
            this.panelStep2.ResumeLayout(false);
            this.panelHeader.ResumeLayout(false);
            this.panelIntro.ResumeLayout(false);
            this.panelStep1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private void keypressed(object sender, System.Windows.Forms.KeyPressEventArgs e) {
            // Every keystroke is swallowed first and let through only if it is a control
            // character, such as Backspace, or a valid key character once uppercased. The original
            // case is inserted, and textChanged then uppercases it.
            e.Handled = true;
            char keyChar = char.ToUpper(e.KeyChar);

            if (char.IsControl(keyChar)) {
                e.Handled = false;
            }
            
            if (LicenseKey.CharIsValid(keyChar)) {
                e.Handled = false;
            }
        }

        private void boxKey1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
            // Once the caret reaches MaxLength, which is five, focus jumps to the second box.
            if (boxKey1.SelectionStart >= boxKey1.MaxLength) {
                boxKey2.Focus();
                boxKey1.SelectionStart = 0;
            }
        }

        private void textChanged(object sender, System.EventArgs e) {
            // force the boxtext to be uppercase.
            if (sender is TextBox) {
                TextBox box = (TextBox) sender;
                // Assigning Text moves the caret to the start, so its position is saved here and
                // restored afterward. A caret already at 0 needs no restore.
                int selectionStart = box.SelectionStart;

                box.Text = box.Text.ToUpper();

                if (selectionStart > 0) {
                    box.SelectionStart = selectionStart;
                }
            }
        
            // Both boxes share this handler, so the checksum always sees the two halves joined. A
            // passing key shows a note and moves focus to OK; any other text clears the note.
            string fullKey = boxKey1.Text + boxKey2.Text;
            if (LicenseKey.VerifyCheckSum(fullKey)) {
                labelSuccess.Text = "Key is OK!";
                buttonOK.Focus();
            } else {
                labelSuccess.Text = "";
            }
        }

        private void cancelClick(object sender, System.EventArgs e) {
            this.Close();
        }

        private void clickedOK(object sender, System.EventArgs e) {
            // Loading the stored key first keeps its other saved values, such as EvalStart. The
            // typed key is saved whether or not its checksum passes, and Save stamps Date only
            // when it does.
            RegistrationKey key = RegistrationKey.Load();

            key.Key = boxKey1.Text + boxKey2.Text;
            key.EmailAddress = emailAddrBox.Text;
            key.Save();

            this.Close();
        }

        private void linkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            string url = AddIn.Me.Info.HttpPurchaseUrl;
            // Process.Start with a URL hands it to the system's default handler, normally the
            // browser.
            Process.Start(url);
        }

    }
}
