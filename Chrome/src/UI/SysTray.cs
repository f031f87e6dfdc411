/*
 * Runs the add-in's tray icon and context menu, and drives update checks for its assembly. The
 * constructor fills in the menu texts, copies the options, points the updater at a manifest URL,
 * and subscribes to option changes and to shutdown cleanup. When a manifest arrives, the updater
 * calls back here: its signature is verified, and then either an update offer or a server notice
 * is shown in a fresh notify form. Accepting the offer starts the download. The completion
 * callback compares the file's MD5 with the one saved from the manifest before it reports success
 * or failure. The fields patchMD5, linkUrl and notifyForm carry state from one of these callbacks
 * to the next.
 */
using System ;
using System.Drawing ;
using System.Diagnostics ;             //  for Process.Start()
using System.Collections ;             //  for IEnumerator
using System.Runtime.InteropServices ; //  for StructLayout
using Extensibility ;
using Rennonor.Forms ;
using IO = System.IO ;
using System.Windows.Forms ;
using Chrome.Configuration ;
using Rennonor.AppUpdater ;
using Rennonor.Diagnostics ;
using JalveTix.Objects;
using Rennonor.Security ;

namespace Chrome.UI
{
/// <summary>
/// A borderless form that only hosts the components; the constructor keeps it hidden, and its Text
/// is changed for each message without showing it.
/// </summary>
public class SysTray : System.Windows.Forms.Form
{
    /// <summary>
    /// Target of a notice's link label; it is set only when a notice is displayed.
    /// </summary>
    string     linkNotice = null;
    /// <summary>
    /// The notification window now open, or null once it has closed; BeginNotify replaces it for
    /// every new message.
    /// </summary>
    UpdateNotifyForm notifyForm = null;
    /// <summary>
    /// Download page taken from the manifest and opened by the Release Notes link.
    /// </summary>
    string     linkUrl = null;
    /// <summary>
    /// Expected MD5 of the patch; the check callback stores it from the verified manifest and the
    /// completion callback compares the download against it.
    /// </summary>
    string     patchMD5 = null;
    /// <summary>
    /// Last known AutoCheckUpdates value; options_Changed compares the new setting against it to
    /// decide whether to start or stop the poller.
    /// </summary>
    bool       autoCheckUpdates;
    bool       showIcon = false;

	private System.Windows.Forms.NotifyIcon sysTrayIcon;
	private System.Windows.Forms.ContextMenu contextMenu1;
	private System.Windows.Forms.MenuItem menuItem1;
	private System.Windows.Forms.MenuItem menuItem4;
	private System.Windows.Forms.MenuItem menuItem5;
	private System.Windows.Forms.MenuItem menuItem6;
	private System.Windows.Forms.MenuItem menuItem7;
	private Rennonor.AppUpdater.AppUpdater appNetworkUpdate;
	private System.Windows.Forms.MenuItem menuItem9;
	private System.Windows.Forms.MenuItem menuItem12;
	private System.Windows.Forms.MenuItem menuItem8;
	private System.Windows.Forms.MenuItem menuItem13;
	private System.Windows.Forms.MenuItem menuItem14;
	private System.ComponentModel.IContainer components;

    /// <summary>
    /// Options may be null; then showIcon and autoCheckUpdates keep their false defaults, so the
    /// icon stays hidden and no polling starts.
    /// </summary>
    public SysTray(Options options)
    {
        //
        // Required for Windows Form Designer support
        //
        InitializeComponent();

        //  UI Localization
        foreach (MenuItem mi in this.contextMenu1.MenuItems)
        {
            // Each item's text is a format pattern: {0} takes the add-in name and {1} its company
            // URL, so "Check {1} for Updates" shows the URL. Separators ("-") have no placeholders
            // and pass through unchanged.
            if (mi != null && mi.Text != null)
                mi.Text = string.Format (mi.Text, AddIn.Me.Info.Name, AddIn.Me.Info.CompanyUrl);
        }

        if (options != null)
        {
            if (options.UpdaterUrl != null && options.UpdaterUrl.Length > 0)
            {
                appNetworkUpdate.UpdateUrl = options.UpdaterUrl;
            }
            showIcon = options.ShowSysTrayIcon;
            autoCheckUpdates = options.AutoCheckUpdates;
            // Later option edits arrive in options_Changed, which starts or stops the poller and
            // shows or hides the icon.
            options.Changed += new EventHandler(this.options_Changed);
        }

        // The assembly and the manifest address are set even with automatic checks off, for a
        // poller started later from the options and for Check for Updates.
        appNetworkUpdate.AssemblyToUpdate = System.Reflection.Assembly.GetExecutingAssembly();
        string manifestUrl = AddIn.Me.Info.HttpProductUrl + "/download/Version.xml" ;
        // The query carries a hash of the user's address from UserGuid and the add-in version,
        // e.g. ".../download/Version.xml?userid=<hash>&ver=<version>".
        manifestUrl += "?userid="+UserGuid+"&ver="+AddIn.Me.Info.Version;
        // The options' UpdaterUrl, where there is one, wins over the product's own.
        if (appNetworkUpdate.UpdateUrl.Length == 0)
            appNetworkUpdate.UpdateUrl = manifestUrl;
        // The poller starts here only when automatic checks are on; CheckForUpdates runs a check
        // whether or not it is running.
        if (autoCheckUpdates)
            appNetworkUpdate.Poller.Start();

        if (sysTrayIcon != null)
        {
           // The designer leaves the icon visible with empty text; these lines set the real icon,
           // tooltip and visibility.
           sysTrayIcon.Icon = AddIn.Me.Info.Icon;
           sysTrayIcon.Visible = showIcon ;
           sysTrayIcon.Text = AddIn.Me.Info.Name;
        }
        else
        {
           Log.Debug ("systray: Could not setup sysTrayIcon - its null");
        }

        this.Visible = false ;
        if (UICleanup.UICleanupObj != null)
        {
            // At shutdown, UICleanup_Cleanup stops the poller and the downloader and hides the
            // icon.
            UICleanup.UICleanupObj.Cleanup += new UICleanup.UICleanupHandler(UICleanup_Cleanup);
        }
        else 
        {
            Log.Debug ("systray: could not set cleanup handler");
        }
    }

    /// <summary>
    /// Asks the updater for one check straight away, independent of the poller, and returns its
    /// result unchanged.
    /// </summary>
    public bool CheckForUpdates ( )
    {
        return appNetworkUpdate.CheckForUpdates ();
    }

    /// <summary>
    /// Hex MD5 of the current user's address, sent in the manifest URL in place of the address
    /// itself.
    /// </summary>
    private string UserGuid
    {
        get
        {
            string     email = NameSpace.Current.CurrentUserAddress;
            MD5Hash  emailHash = new MD5Hash (email);
            return (emailHash.HexString);
        }
    }

	#region Windows Dispose

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// Disposing the container also disposes the tray icon and the updater, because both were
		// created with it as their container.
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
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
		this.components = new System.ComponentModel.Container();
		System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SysTray));
		this.sysTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
		this.contextMenu1 = new System.Windows.Forms.ContextMenu();
		this.menuItem1 = new System.Windows.Forms.MenuItem();
		this.menuItem6 = new System.Windows.Forms.MenuItem();
		this.menuItem8 = new System.Windows.Forms.MenuItem();
		this.menuItem13 = new System.Windows.Forms.MenuItem();
		this.menuItem14 = new System.Windows.Forms.MenuItem();
		this.menuItem12 = new System.Windows.Forms.MenuItem();
		this.menuItem4 = new System.Windows.Forms.MenuItem();
		this.menuItem7 = new System.Windows.Forms.MenuItem();
		this.menuItem9 = new System.Windows.Forms.MenuItem();
		this.menuItem5 = new System.Windows.Forms.MenuItem();
		this.appNetworkUpdate = new Rennonor.AppUpdater.AppUpdater(this.components);
		((System.ComponentModel.ISupportInitialize)(this.appNetworkUpdate)).BeginInit();
		// 
		// sysTrayIcon
		// 
		this.sysTrayIcon.ContextMenu = this.contextMenu1;
		this.sysTrayIcon.Text = "";
		this.sysTrayIcon.Visible = true;
		this.sysTrayIcon.DoubleClick += new System.EventHandler(this.sysTrayIcon_DoubleClick);
		// 
		// contextMenu1
		// 
		this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItem1,
																					 this.menuItem6,
																					 this.menuItem8,
																					 this.menuItem13,
																					 this.menuItem14,
																					 this.menuItem12,
																					 this.menuItem4,
																					 this.menuItem7,
																					 this.menuItem9,
																					 this.menuItem5});
		// 
		// menuItem1
		// 
		this.menuItem1.Index = 0;
		this.menuItem1.Text = "About {0}";
		this.menuItem1.Click += new System.EventHandler(this.click_About);
		// 
		// menuItem6
		// 
		this.menuItem6.Index = 1;
		this.menuItem6.Text = "{0} Help";
		this.menuItem6.Click += new System.EventHandler(this.click_Help);
		// 
		// menuItem8
		// 
		this.menuItem8.Index = 2;
		this.menuItem8.Text = "Check {1} for Updates";
		this.menuItem8.Click += new System.EventHandler(this.click_CheckForUpdates);
		// 
		// menuItem13
		// 
		this.menuItem13.Index = 3;
		this.menuItem13.Text = "Report a Bug";
		this.menuItem13.Click += new System.EventHandler(this.click_ReportABug);
		// 
		// menuItem14
		// 
		this.menuItem14.Index = 4;
		this.menuItem14.Text = "Make a Suggestion";
		this.menuItem14.Click += new System.EventHandler(this.click_MakeASuggestion);
		// 
		// menuItem12
		// 
		this.menuItem12.Index = 5;
		this.menuItem12.Text = "-";
		// 
		// menuItem4
		// 
		this.menuItem4.Index = 6;
		this.menuItem4.Text = "Show Indexer Status";
		this.menuItem4.Click += new System.EventHandler(this.click_Indexer);
		// 
		// menuItem7
		// 
		this.menuItem7.Index = 7;
		this.menuItem7.Text = "{0} Options";
		this.menuItem7.Click += new System.EventHandler(this.click_Options);
		// 
		// menuItem9
		// 
		this.menuItem9.Index = 8;
		this.menuItem9.Text = "-";
		// 
		// menuItem5
		// 
		this.menuItem5.Index = 9;
		this.menuItem5.Text = "Search";
		this.menuItem5.Click += new System.EventHandler(this.click_Search);
		// 
		// appNetworkUpdate
		// 
		this.appNetworkUpdate.AssemblyToUpdate = ((System.Reflection.Assembly)(resources.GetObject("appNetworkUpdate.AssemblyToUpdate")));
		this.appNetworkUpdate.Poller.AutoStart = false;
		this.appNetworkUpdate.Poller.DownloadOnDetection = false;
		this.appNetworkUpdate.Poller.InitialPollInterval = 60;
		this.appNetworkUpdate.Poller.PollInterval = 86400;
		this.appNetworkUpdate.OnCheckForUpdate += new Rennonor.AppUpdater.AppUpdater.CheckForUpdateEventHandler(this.Updater_CheckNewSoftware);
		this.appNetworkUpdate.OnUpdateComplete += new Rennonor.AppUpdater.AppUpdater.UpdateCompleteEventHandler(this.Updater_UpdateCompleted);
		// 
		// SysTray
		// 
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.ClientSize = new System.Drawing.Size(256, 78);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.Name = "SysTray";
		this.Text = "SysTray";
		((System.ComponentModel.ISupportInitialize)(this.appNetworkUpdate)).EndInit();

	}
	#endregion


    #region Context Menu

    /// <summary>
    /// The About form is modal; it is disposed once ShowDialog returns.
    /// </summary>
    private void click_About(object sender, System.EventArgs e)
    {
        AboutForm   aboutForm = new AboutForm ();
        aboutForm.ShowDialog ();
        aboutForm.Activate ();
        aboutForm.Dispose ();
    }

    private void click_Help(object sender, System.EventArgs e)
    {
        HelpEx.ShowHelp (null, AddIn.Me.Info.HelpFile);
    }

    private void click_Options(object sender, System.EventArgs e)
    {
        // The Options, Check for Updates, Report a Bug and Make a Suggestion items all call the
        // matching ChromeBar actions instead of acting here.
        ChromeBar.OptionsAction ();
    }

    private void click_Search(object sender, System.EventArgs e)
    {
            AddIn.Me.SearchForm.Wakeup();
    }

    private void click_CheckForUpdates(object sender, System.EventArgs e)
    {
            ChromeBar.CheckForUpdatesAction();
    }

	private void click_ReportABug(object sender, System.EventArgs e)
	{
            ChromeBar.ReportABugAction();
	}

	private void click_MakeASuggestion(object sender, System.EventArgs e)
	{
            ChromeBar.MakeASuggestionAction();
	}


    #endregion

    #region Check for Updates

    // Callback to use new version
    private bool Updater_CheckNewSoftware (object sender, ServerManifest vm)
    {
        // The result goes back to the updater. It is true only when the verified manifest reports
        // a newer version than the one installed, and false after any failure or when a notice is
        // shown instead.
        bool  updateFlag = false;
        try
        {
            AppUpdater  updater = (AppUpdater) sender;
            IO.Stream   pubKeyStream = null;
            string      pubKeyXML = string.Empty;
            try
            {
                // The key that verifies manifests is an embedded resource; if it cannot be read,
                // the manifest is rejected.
                pubKeyStream = typeof(AddIn).Assembly.GetManifestResourceStream ("Chrome.LookoutDownloadPubKey.xml");
                IO.StreamReader  pubKeyReader = new IO.StreamReader (pubKeyStream);
                pubKeyXML = pubKeyReader.ReadToEnd ();
                pubKeyReader.Close ();
            }
            catch (Exception ie)
            {
                Log.Error ("Could not import public key: " + ie.Message);
                return (false);
            }
        
            // Nothing in the manifest is used until its signature checks out against that key.
            if (!SignedXmlHelper.Verify (vm.XML, pubKeyXML))
            {
                Log.Error ("Downloaded upgrade manifest file with invalid signature");
                return (false);
            }

            // Stored even when no update is offered, so the completion callback always compares
            // against the latest verified manifest.
            patchMD5 = vm.MD5;
            updateFlag = vm.IsServerVersionNewer (updater.GetLatestInstalledVersion ());
            if (updateFlag)
            {
                Log.Debug ("Systray: found new version available for download: "+vm.AvailableVersion);
                linkUrl = vm.NewVersionURL;
                // Handlers are added to the fresh form from BeginNotify, so repeated checks never
                // stack handlers on one form.
                BeginNotify ();
                this.Text = "Update Available";
                notifyForm.labelMessage.Text = string.Format (
                    "A new version {0} of {1} is available!  {2}" + 
                    " Would you like to download it now?", vm.AvailableVersion, AddIn.Me.Info.Name, vm.NewVersionComment);
                notifyForm.linkLabelRelNotes.Text = "Release Notes";
                notifyForm.linkLabelRelNotes.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRelNotes_LinkClicked);
                notifyForm.buttonAccept.Text = "&Yes";
                notifyForm.buttonAccept.Click += new System.EventHandler(this.Download_Click);
                notifyForm.buttonDismiss.Text = "&No";
                notifyForm.buttonDismiss.Click += new System.EventHandler(this.Cancel_Click);
                notifyForm.Reveal ();
            }
            else if (vm.NoticeMessage != null && vm.NoticeMessage.Length > 0)
            {
                // A new notice starts unshown; a notice seen before comes back after its reminder
                // interval.
                if (vm.NoticeMessage != AddIn.Me.Options.NoticeLastMessage)
                {
                    // Recording a new message with MinValue as its last display makes its first
                    // check pass the time test below.
                    AddIn.Me.Options.NoticeLastMessage = vm.NoticeMessage;
                    AddIn.Me.Options.NoticeLastDisplay = DateTime.MinValue;
                    AddIn.Me.Options.Save ();
                }

                string  noticeRegistry = vm.NoticeRegistry;
                // The notice is skipped when the named registry key exists under either the
                // current user or the local machine hive; when no key is named, the notice goes on
                // to the time test.
                if (noticeRegistry == null ||
                    noticeRegistry.Length == 0 ||
                    !KeyExists (Microsoft.Win32.Registry.CurrentUser, noticeRegistry) &&
                    !KeyExists (Microsoft.Win32.Registry.LocalMachine, noticeRegistry))
                {
                    // A non-numeric interval throws here; the outer catch logs it and the callback
                    // returns false.
                    int           days = int.Parse (vm.NoticeReminderInterval);
                    System.TimeSpan reminderTimespan = new System.TimeSpan (days, 0, 0, 0, 0);
                    // A notice with no reminder interval is shown once.
                    if ((days > 0 || AddIn.Me.Options.NoticeLastDisplay == DateTime.MinValue) &&
                        (AddIn.Me.Options.NoticeLastDisplay + reminderTimespan) < DateTime.Now)
                    {
                        // Example: with days = 7 and a new notice, MinValue plus 7 days is before
                        // now, so the notice shows and NoticeLastDisplay becomes now; it reappears
                        // only once seven more days have passed. With days = 0, the first
                        // condition holds only while NoticeLastDisplay is MinValue, so after one
                        // showing the same message stays hidden.
                        AddIn.Me.Options.NoticeLastMessage = vm.NoticeMessage;
                        AddIn.Me.Options.NoticeLastDisplay = DateTime.Now;
                        AddIn.Me.Options.Save ();

                        BeginNotify ();
                        this.Text = vm.NoticeTitle;
                        notifyForm.labelMessage.Text = vm.NoticeMessage;
                        notifyForm.linkLabelRelNotes.Text = vm.NoticeLinkText;
                        linkNotice = vm.NoticeLink;
                        notifyForm.linkLabelRelNotes.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelNoticeLink_LinkClicked);
                        // A notice offers no download, so only the dismiss button, relabelled OK,
                        // is left.
                        notifyForm.buttonAccept.Visible = false;
                        notifyForm.buttonDismiss.Text = "&OK";
                        notifyForm.buttonDismiss.Click += new System.EventHandler(this.Cancel_Click);
                        notifyForm.buttonDismiss.Visible = true;
                        notifyForm.Reveal ();
                    }
                }
            }
        }
        catch (Exception ee)
        {
            Log.Debug ("Systray: Caught exception checking for new update: " + ee.Message);
            updateFlag = false;
        }
        return (updateFlag);
    }

    /// <summary>
    /// Opens the subkey read-only and closes it at once; only whether it exists matters.
    /// </summary>
    private static bool KeyExists (Microsoft.Win32.RegistryKey root, string name)
    {
        using (Microsoft.Win32.RegistryKey key = root.OpenSubKey (name))
            return key != null;
    }

    // Callback when new version finished downloading
    private void Updater_UpdateCompleted (object sender, UpdateCompleteEventArgs e)
    {
        try
        {
            Log.Debug ("Systray: Update software completed - "+e.UpdateSucceeded);
            // The result window replaces the "Downloading..." window that Download_Click opened.
            BeginNotify ();

            // Verify MD5 if no error
            string   downloadMD5 = "";
            if (e.UpdateSucceeded)
            {
                try
                {
                    // If reading the file throws an IOException, downloadMD5 keeps its initial
                    // value and still goes through the comparison below.
                    downloadMD5 = SignedXmlHelper.ComputeMD5 (e.NewFile);
                }
                catch (System.IO.IOException) { }
                // A mismatch turns a reported success into a failure, so the failure branch below
                // shows the checksum message.
                if (downloadMD5 != patchMD5)
                {
                    Log.Error ("Patch download did NOT match expected MD5.  Upgrade failed");
                    e.UpdateSucceeded = false;
                    e.ErrorMessage = "MD5 checksum for downloaded patch did not match.";
                }
            }

            if (e.UpdateSucceeded)
            {
                this.Text = "Download Complete";
                notifyForm.labelMessage.Text = string.Format ("{0} Download Complete.\n\n"+
                    "Installation will complete the next time you start Outlook.",
                    AddIn.Me.Info.Name);
                notifyForm.buttonAccept.Text = "&Ok";
                // Accept is relabelled and made to close the window, since it is the only button
                // left visible.
                notifyForm.buttonAccept.Click += new EventHandler (Cancel_Click);
                notifyForm.buttonDismiss.Visible = false;
                notifyForm.linkLabelRelNotes.Visible = false;
            }
            else
            {
                string  errorDesc;
                // Without an error message, the bracketed part of the text is left empty.
                if (e.ErrorMessage != null) errorDesc = "(Error was "+e.ErrorMessage+")";
                else errorDesc = "";
                this.Text = "Download Failed";
                notifyForm.labelMessage.Text = string.Format (
                    "{0} download Failed {1}. Will reattempt the next time you start Outlook.\n\n", 
                    AddIn.Me.Info.Name, errorDesc);
                notifyForm.buttonDismiss.Visible = false;
                notifyForm.buttonAccept.Visible = false;
                notifyForm.linkLabelRelNotes.Visible = false;
                Log.Debug ("Systray: upgrade failure "+errorDesc);
                if (e.FailureException != null) Log.Debug ("Systray: upgrade failure was "+e.FailureException.ToString ());
            }
            notifyForm.Reveal ();
        }
        catch (Exception ee)
        {
            Log.Error (ee, "Systray: Caught exception showing the update download result");
        }
    }

    #endregion // Check for Updates

    #region Configuration Options

    // A Callback which is called when the options in the configuration file get changed by the user
    private void options_Changed(object sender, EventArgs e)
    {
        try
        {
            Options configuration = (Options)sender;
            // The old value has to be read before it is overwritten below. Only a real change
            // starts or stops the poller, so saving unrelated options leaves a running poller
            // alone.
            if (autoCheckUpdates != configuration.AutoCheckUpdates)
            {
                if (autoCheckUpdates)
                {
                    appNetworkUpdate.Poller.Stop ();
                }
                else
                {
                    appNetworkUpdate.Poller.Start ();
                }
            }
            autoCheckUpdates = configuration.AutoCheckUpdates;
            showIcon = configuration.ShowSysTrayIcon;
            sysTrayIcon.Visible = showIcon;
        }
        catch {}
    }

    #endregion Configuration Options

    #region Application Shutdown

    /// <summary>
    /// Stops background polling and any download in progress, then hides the icon; errors are
    /// swallowed so shutdown goes on.
    /// </summary>
    private void UICleanup_Cleanup()
    {
        try
        {
            appNetworkUpdate.Poller.Stop ();
            appNetworkUpdate.Downloader.Stop ();
            sysTrayIcon.Visible = false;
        }
        catch
        {
        }
    }

    #endregion

    #region Update Notify Form

    private void BeginNotify ()
    {
        // The old form is closed before the new one is assigned, because its Closed handler sets
        // the field to null.
        if (notifyForm != null && !notifyForm.IsDisposed)
            notifyForm.Close ();
        notifyForm = new UpdateNotifyForm ();
        notifyForm.Closed += new EventHandler(notifyForm_Closed);
    }

    // Callback by UpdateNotifyForm when form closes
    private void notifyForm_Closed (object sender, EventArgs e)
    {
        notifyForm = null;
    }

    private void Download_Click (object sender, System.EventArgs e)
    {
        try
        {
            // The poller is stopped so no further checks run while the patch downloads;
            // Updater_UpdateCompleted reports the outcome in a new window.
            appNetworkUpdate.Poller.Stop ();
            appNetworkUpdate.Downloader.Start ();
            BeginNotify ();
            this.Text = "Downloading...";
            notifyForm.labelMessage.Text = "I'll get started downloading and let you know as soon as I'm done.  It should take just a few minutes.  In the meantime, feel free to use Outlook normally.";
            notifyForm.buttonDismiss.Visible = false;
            notifyForm.buttonAccept.Visible = false;
            notifyForm.linkLabelRelNotes.Visible = false;
            notifyForm.Show ();
        }
        catch (Exception ee)
        {
            Log.Error (ee, "Systray: Caught exception starting the update download");
        }

    }

    private void Cancel_Click (object sender, System.EventArgs e)
    {
        try
        {
            // notifyForm is already null if the window has closed; the empty catch absorbs that
            // case.
            notifyForm.Close ();
        }
        catch {}

    }

    private void linkLabelRelNotes_LinkClicked (object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            // linkUrl comes from the manifest; Process.Start passes it to the shell, and any
            // failure is ignored.
            Process.Start (linkUrl);
        }
        catch {}
    }

    private void linkLabelNoticeLink_LinkClicked (object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            Process.Start (linkNotice);
        }
        catch {}
    }

    private void sysTrayIcon_DoubleClick(object sender, EventArgs e)
    {
        // Double-clicking the icon does the same as the Search menu item.
        AddIn.Me.SearchForm.Wakeup ();
    }

    private void click_Indexer(object sender, EventArgs e)
    {
        IndexerForm.CurrentForm.ShowFront ();
    }

    #endregion
}

}
