namespace Rennonor.Wizard
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// The form that hosts the steps of a wizard. Every BaseStep added to its Controls becomes a
	/// step; the first one added is shown first. Only the step on display is attached to the
	/// wizard, so only it answers the Next, Back and Finish clicks. Next moves to the step named by
	/// the current step's NextStep, Back to its PreviousStep; a step whose NextStep is
	/// BaseStep.FinishStep turns Next into Finish.
	/// </summary>
	public class BaseWizard : Form
	{
		public event EventHandler NextClicked;
		public event EventHandler BackClicked;
		public event EventHandler FinishClicked;

		private ArrayList steps = new ArrayList();
		private BaseStep current;
		private Panel panelHeader = new Panel();
		private Label labelTitle = new Label();
		private Label labelDescription = new Label();
		private Panel panelButtons = new Panel();
		private Button buttonBack = new Button();
		private Button buttonNext = new Button();
		private Button buttonCancel = new Button();

		public BaseWizard()
		{
			labelTitle.Font = new Font(Font, FontStyle.Bold);
			labelTitle.Dock = DockStyle.Top;
			labelDescription.Dock = DockStyle.Fill;
			labelDescription.Padding = new Padding(16, 0, 0, 0);
			panelHeader.BackColor = Color.White;
			panelHeader.Dock = DockStyle.Top;
			panelHeader.Height = 60;
			panelHeader.Padding = new Padding(8);
			panelHeader.Controls.AddRange(new Control[] { labelDescription, labelTitle });

			buttonBack.Text = "< &Back";
			buttonNext.Text = "&Next >";
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			int x = 8;
			foreach (Button button in new Button[] { buttonBack, buttonNext, buttonCancel })
			{
				button.Location = new Point(x, 10);
				button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
				x += button.Width + (button == buttonNext ? 12 : 2);
			}
			panelButtons.Dock = DockStyle.Bottom;
			panelButtons.Height = 44;
			panelButtons.Controls.AddRange(new Control[] { buttonBack, buttonNext, buttonCancel });
			buttonBack.Click += delegate { Raise(BackClicked); };
			buttonNext.Click += delegate { Raise(current != null && current.IsFinished ? FinishClicked : NextClicked); };

			Controls.Add(panelHeader);
			Controls.Add(panelButtons);
			AcceptButton = buttonNext;
			CancelButton = buttonCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(500, 360);
			Layout += delegate { AlignButtons(); };
		}

		private void AlignButtons()
		{
			int right = panelButtons.ClientSize.Width - 8;
			buttonCancel.Left = right - buttonCancel.Width;
			buttonNext.Left = buttonCancel.Left - 12 - buttonNext.Width;
			buttonBack.Left = buttonNext.Left - 2 - buttonBack.Width;
		}

		private void Raise(EventHandler handler)
		{
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// The step on display.
		/// </summary>
		public BaseStep CurrentStep
		{
			get { return current; }
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			BaseStep step = e.Control as BaseStep;
			if (step != null)
			{
				steps.Add(step);
				step.Dock = DockStyle.Fill;
				step.Visible = false;
				// Docked last, so it fills what the header and the buttons leave.
				step.BringToFront();
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			foreach (BaseStep step in steps)
				step.FireResetStepEvent();
			if (steps.Count > 0)
				ShowStep((BaseStep) steps[0]);
		}

		public void MoveNext()
		{
			ShowStep(FindStep(current.NextStep));
		}

		public void MoveBack()
		{
			ShowStep(FindStep(current.PreviousStep));
		}

		private BaseStep FindStep(string name)
		{
			foreach (BaseStep step in steps)
				if (step.Name == name)
					return step;
			throw new ArgumentException("the wizard has no step named \"" + name + "\"");
		}

		private void ShowStep(BaseStep step)
		{
			if (current != null)
			{
				current.Wizard = null;
				current.Visible = false;
			}
			current = step;
			step.Wizard = this;
			panelHeader.Visible = step.PageLayout == PageLayout.InteriorPage;
			labelTitle.Text = step.StepTitle;
			labelDescription.Text = step.Description;
			buttonBack.Enabled = step.PreviousStep.Length > 0;
			buttonNext.Text = step.IsFinished ? "&Finish" : "&Next >";
			step.Visible = true;
			step.FireShowEvent(new ShowStepEventArgs());
		}
	}
}
