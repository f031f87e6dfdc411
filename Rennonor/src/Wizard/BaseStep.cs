namespace Rennonor.Wizard
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Security.Permissions;

	/// <summary>
	/// Summary description for BaseStep.
	/// </summary>
	[DefaultEvent("ShowStep")]
	public class BaseStep : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Returning this value as the NextStep will indicate that it is the last step of the 
		/// wizard process.  The wizard will automatically change the text of the Next button to Finish
		/// </summary>
		public const string FinishStep = "FINISHED";

		/// <summary>
		/// Each object is a unique key into the per-instance Events list. The list matches keys by
		/// reference, so every event needs its own instance.
		/// </summary>
		private static readonly object stepTitleChanged = new object();
		private static readonly object descriptionChanged = new object();
		private static readonly object previousStepChanged = new object();
		private static readonly object nextStepChanged = new object();
		private static readonly object showStep = new object();
		private static readonly object sideBarImageChanged = new object();
		private static readonly object sideBarLogoChanged = new object();
		private static readonly object logoChanged = new object();
		private static readonly object resetStep = new object();
		private static readonly object validateStep = new object();

		/// <summary>
		/// Size of the logo, and text displayed at the top of the interior pages
		/// </summary>
		protected static Size DefaultExteriorPageSize = new Size(493, 68);

		/// <summary>
		/// Sie of the logo and text at the top of the exterior page
		/// </summary>
		protected static Size DefaultInteriorPageSize = new Size(403, 68);

		/// <summary>
		/// Keeps track of the title of the step
		/// </summary>
		private string title = "";

		/// <summary>
		/// Keeps track of the description of the step
		/// </summary>
		private string description = "";

		/// <summary>
		/// Keeps track of the parent wizard
		/// </summary>
		private BaseWizard wizard = null;

		/// <summary>
		/// Keeps track of the previous step 
		/// </summary>
		private string previousStep = "";

		/// <summary>
		/// Keeps track of the next step
		/// </summary>
		private string nextStep = "";

		/// <summary>
		/// Required designer variable
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// CTor
		/// </summary>
		public BaseStep()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Performs cleanup actions
		/// </summary>
		/// <param name="disposing">Indicates if it needs to cleanup managed resources</param>
		protected override void Dispose(bool disposing)
		{
			// The components container is only touched on an explicit Dispose. When called from a
			// finalizer, managed objects may already be gone.
			if(disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.Name = "BaseStep";
			this.Size = new System.Drawing.Size(472, 236);
		}

		/// <summary>
		/// Gets/Sets the text that will be displayed in the white portion above the step
		/// </summary>
		[Category("Wizard Step"), DefaultValue("Step Title")]
		[Description("Gets/Sets the text that will be displayed in the white portion above the step")]
		[Browsable(true)]
		public string StepTitle
		{
			get
			{
				return title;
			}
			set
			{
				// The event fires on every assignment, even when the value is unchanged. Null is
				// stored as given.
				title = value;
				OnStepTitleChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets/Sets the text that will be displayed in the description above the step
		/// </summary>
		[
		Browsable(true), Category("Wizard Step"),
		Description("Gets/Sets the text that will be displayed in the description above the step"),
		DefaultValue("Step Description")
		]
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
				OnDescriptionChanged(EventArgs.Empty);
			}
		}

		private PageLayout pageLayout = PageLayout.InteriorPage;

		/// <summary>
		/// Gets/Sets how the wizard lays out the page around the step
		/// </summary>
		[Browsable(true), Category("Wizard Step"), DefaultValue(PageLayout.InteriorPage)]
		public PageLayout PageLayout
		{
			get { return pageLayout; }
			set { pageLayout = value; }
		}

		/// <summary>
		/// Gets/Sets the previous step in the wizard process
		/// </summary>
		[
		Browsable(true),Category("Wizard Step"),
		Description("Gets/Sets the previous step in the wizard process"),
		DefaultValue("")
		]
		public string PreviousStep
		{
			get
			{
				return previousStep;
			}
			set
			{
				// The name is stored as given. Nothing checks that a step by that name exists.
				previousStep = value;
				OnPreviousStepChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets/Sets the next step in the wizard process
		/// </summary>
		[
		Browsable(true), Category("Wizard Step"),
		Description("Gets/Sets the next step in the wizard process"),
		DefaultValue("")
		]

		public string NextStep
		{
			get
			{
				return nextStep;
			}
			set
			{
				// The name is stored as given. Assigning FinishStep here has the same effect as
				// setting IsFinished to true, and unlike that setter it also raises
				// NextStepChanged.
				nextStep = value;
				OnNextStepChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets/Sets the wizard that this step is a part of
		/// </summary>
		[Browsable(false)]
		public BaseWizard Wizard
		{
			get
			{
				return wizard;
			}
			set
			{
				// Detach must run before the field is overwritten, because DetachWizard reads
				// this.Wizard to find the old wizard. If the order were swapped, the handlers
				// would stay on the old wizard, and its Next, Back and Finish clicks would keep
				// driving this step.
				if(wizard != null)
					DetachWizard();
				wizard = value;
				if (value != null)
					AttachWizard();
			}
		}

		/// <summary>
		/// Detach the wizard from this step
		/// </summary>
		private void DetachWizard()
		{
			// Clear out the events
			this.Wizard.NextClicked  -= new EventHandler(Wizard_OnNextClicked);
			this.Wizard.BackClicked  -= new EventHandler(Wizard_OnBackClicked);
			this.Wizard.FinishClicked-= new EventHandler(Wizard_OnFinishClicked);
		}

		/// <summary>
		/// Attach the wizard to this step
		/// </summary>
		private void AttachWizard()
		{
			// Every step attached to a wizard handles every click that wizard raises. Nothing here
			// checks whether this step is the one on display.
			this.Wizard.NextClicked += new EventHandler(Wizard_OnNextClicked);
			this.Wizard.BackClicked += new EventHandler(Wizard_OnBackClicked);
			this.Wizard.FinishClicked += new EventHandler(Wizard_OnFinishClicked);  
		}

		/// <summary>
		/// Gets/Sets whether this is the last step of the wizard
		/// </summary>
		[Category("Wizard Step"), Browsable(true),
		Description("Gets/Sets whether this is the last step of the wizard"),
		DefaultValue(false)]
		public bool IsFinished
		{
			get
			{
				// This is an exact, case-sensitive match against FinishStep. A NextStep of
				// "finished" does not count as the last step.
				return nextStep == FinishStep;
			}
			set
			{
				// This writes the field directly, so NextStepChanged is not raised. Setting false
				// clears NextStep to "" even when it held the name of a real step.
				if(value)
					nextStep = BaseStep.FinishStep;
				else
					nextStep = "";
			}
		}

		#region Events
		[Category("Wizard Step"),Description("Fired when the NextStep property has changed"),Browsable(true)]
		public event System.EventHandler NextStepChanged
		{
			add
			{
				Events.AddHandler(nextStepChanged, value);
			}
			remove
			{
				Events.RemoveHandler(nextStepChanged, value);
			}
		}

		protected virtual void	OnNextStepChanged (System.EventArgs e)
		{
			// The lookup returns null when no handler has been added, which is why the null check
			// is needed.
			System.EventHandler eh = (System.EventHandler)(Events[nextStepChanged]);
			if(eh != null)
				eh(this, e);
		}

		[Category("Wizard Step"), Description("Fired when the PreviousStep property has changed"), Browsable(true)]
		public event System.EventHandler PreviousStepChanged
		{
			add
			{
				Events.AddHandler(previousStepChanged, value);
			}
			remove
			{
				Events.RemoveHandler(previousStepChanged, value);
			}
		}

		protected virtual void OnPreviousStepChanged(EventArgs e)
		{
			System.EventHandler eh = (System.EventHandler)(Events[previousStepChanged]);
			if(eh != null)
				eh(this, e);
		}

		[Category("Wizard Step"), Description("Fired when the StepTitle property has changed"),Browsable(true)]
		public event System.EventHandler StepTitleChanged
		{
			add
			{
				Events.AddHandler(stepTitleChanged, value);
			}
			remove
			{
				Events.RemoveHandler(stepTitleChanged, value);
			}
		}

		protected virtual void	OnStepTitleChanged (System.EventArgs e)
		{
			System.EventHandler eh = (System.EventHandler)(Events[stepTitleChanged]);
			if(eh != null)
				eh(this, e);
		}

		[Category("Wizard Step"), Description("Fired when the Description property has changed"),Browsable(true)]
		public event System.EventHandler DescriptionChanged
		{
			add
			{
				Events.AddHandler(descriptionChanged, value);
			}
			remove
			{
				Events.RemoveHandler(descriptionChanged, value);
			}
		}

		protected virtual void	OnDescriptionChanged (System.EventArgs e)
		{
			System.EventHandler eh = (System.EventHandler)(Events[descriptionChanged]);
			if(eh != null)
				eh(this, e);
		}

		/// <summary>
		/// Fires every time the step is shown
		/// </summary>
		[Category("Wizard"), Description("Fired every time the step is shown in the wizard"), Browsable(true)]
		public event ShowStepEventHandler ShowStep
		{
			add
			{
				Events.AddHandler(showStep, value);
			}
			remove
			{
				Events.RemoveHandler(showStep, value);
			}
		}

		protected virtual void OnShowStep(ShowStepEventArgs e)
		{
			// Handlers run in the order they were added, all with the same ShowStepEventArgs
			// instance.
			ShowStepEventHandler eh = (ShowStepEventHandler)(Events[showStep]);
			if(eh != null)
				eh(this, e);
		}

		/// <summary>
		/// This event is fired when the wizard is reset, and when it is first shown
		/// </summary>
		[Category("Wizard"), Description("Fired when the step needs to reset itself, this is fired when the wizard is reset and when the wizard is first shown"),Browsable(true)]
		public event System.EventHandler ResetStep
		{
			add
			{
				Events.AddHandler(resetStep, value);
			}
			remove
			{
				Events.RemoveHandler(resetStep, value);
			}
		}

		protected virtual void OnResetStep(EventArgs e)
		{
			System.EventHandler eh = (System.EventHandler)(Events[resetStep]);
			if(eh != null)
				eh(this, e);
		}

		[Category("Wizard Step"), Description("Fired when moving to the next step"),Browsable(true)]
		public event System.ComponentModel.CancelEventHandler ValidateStep
		{
			add
			{
				Events.AddHandler(validateStep, value);
			}
			remove
			{
				Events.RemoveHandler(validateStep, value);
			}
		}

		protected virtual void OnValidateStep(CancelEventArgs e)
		{
			CancelEventHandler eh = (CancelEventHandler)(Events[validateStep]);
			if(eh != null)
				eh(this, e);
		}

		[Category("Wizard Step"), Description("Fired when the Logo property has changed"),Browsable(true)]
		public event System.EventHandler LogoChanged
		{
			add
			{
				Events.AddHandler(logoChanged, value);
			}
			remove
			{
				Events.RemoveHandler(logoChanged, value);
			}
		}

		protected virtual void	OnLogoChanged (System.EventArgs e)
		{
			System.EventHandler eh = (System.EventHandler)(Events[logoChanged]);
			if(eh != null)
				eh(this, e);
		}

		[Category("Wizard Step"), Description("Fired when the SideBarLogo property has changed"),Browsable(true)]
		public event System.EventHandler SideBarLogoChanged
		{
			add
			{
				Events.AddHandler(sideBarLogoChanged, value);
			}
			remove
			{
				Events.RemoveHandler(sideBarLogoChanged, value);
			}
		}

		protected virtual void	OnSideBarLogoChanged (System.EventArgs e)
		{
			System.EventHandler eh = (System.EventHandler)(Events[sideBarLogoChanged]);
			if(eh != null)
				eh(this, e);
		}

		[Category("Wizard Step"), Description("Fired when the SideBarImage property has changed"),Browsable(true)]
		public event System.EventHandler SideBarImageChanged
		{
			add
			{
				Events.AddHandler(sideBarImageChanged, value);
			}
			remove
			{
				Events.RemoveHandler(sideBarImageChanged, value);
			}
		}

		protected virtual void	OnSideBarImageChanged (System.EventArgs e)
		{
			System.EventHandler eh = (System.EventHandler)(Events[sideBarImageChanged]);
			if(eh != null)
				eh(this, e);
		}
		#endregion

		#region overrides

		/// <summary>
		/// Listens to the Wizard's NextClicked event
		/// </summary>
		private void Wizard_OnNextClicked(object o, EventArgs e)
		{
			OnNext();
		}

		/// <summary>
		/// Listens to the Wizard's BackClicked event
		/// </summary>
		private void Wizard_OnBackClicked(object o, EventArgs e)
		{
			OnBack();
		}

		/// <summary>
		/// Listens to the Wizard's FinishClicked event
		/// </summary>
		private void Wizard_OnFinishClicked(object o, EventArgs e)
		{
			OnFinish();
		}

		/// <summary>
		/// Makes sure that the user has permissions
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Make sure that the current user code has
			// the right to use a wizard
			UIPermission permission = new UIPermission(UIPermissionWindow.AllWindows);
			// Demand throws a SecurityException when a caller lacks the permission. It runs after
			// base.OnLoad, so Load handlers have already run by then.
			permission.Demand();
		}

		#endregion

		/// <summary>
		/// Wizard call this when the next button has been clocked,
		/// Will check validation .  If validation succeeds, calls wizard's
		/// MoveNext
		/// </summary>
		protected virtual void OnNext()
		{
			// Cancel starts false, so with no ValidateStep handlers the wizard always moves on.
			// Any one handler setting Cancel to true blocks the move.
			CancelEventArgs e = new CancelEventArgs();
			OnValidateStep(e);
			if(!e.Cancel)
				this.Wizard.MoveNext();
		}

		/// <summary>
		/// Called when the back button has been clicked,
		/// </summary>
		protected virtual void OnBack()
		{
			// Back skips ValidateStep, so the user can leave a step whose input is still invalid.
			this.Wizard.MoveBack();
		}

		/// <summary>
		/// Call when the finish button is clicked.  Checks validation first
		/// then closes the wizard if validation succeeds
		/// </summary>
		protected virtual void OnFinish()
		{
			CancelEventArgs e = new CancelEventArgs();
			// The same validation as Next is required before the dialog may close.
			OnValidateStep(e);
			if(!e.Cancel)
			{
				// DialogResult is set before Close so that the caller of ShowDialog receives OK.
				// Without this, closing would report the form's default result instead.
				this.Wizard.DialogResult = DialogResult.OK;
				this.Wizard.Close();
			}
		}

		/// <summary>
		/// Call ShowStep on this step
		/// </summary>
		/// <param name="e"></param>
		internal void FireShowEvent(ShowStepEventArgs e)
		{
			// This is internal, so only code in this assembly can raise ShowStep from outside the
			// class.
			OnShowStep(e);
		}

		/// <summary>
		/// Call ResetStep on this step
		/// </summary>
		internal void FireResetStepEvent()
		{
			// This is raised with EventArgs.Empty. Handlers get no information about why the reset
			// happened.
			OnResetStep(EventArgs.Empty);
		}
	}
}
