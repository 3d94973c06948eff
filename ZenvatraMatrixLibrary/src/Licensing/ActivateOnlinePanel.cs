/*
 * Runs an online license activation and shows its progress, then replaces the progress view with a
 * success label or an error panel offering Retry, Go Back and Details. StartActivation stores the
 * session it gets back and registers OnActivationCompleted, which ends the panel with a
 * LicenseResult or posts ShowSuccess or ShowError through BeginInvoke. Progress uses a marquee
 * bar, or a one-second timer when the marquee style cannot be set. OnCancelClick and OnTimerTick
 * read _session without a null check, so they rely on StartActivation having run first.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Zenvatra.MatrixLibrary;

namespace Zenvatra.MatrixLibrary.Licensing
{
	internal class ActivateOnlinePanel : LicenseRecordSet
	{
		/// <summary>
		/// Replaced on each StartActivation call, so a retry drops the earlier session.
		/// </summary>
		private LicenseSession _session;
		/// <summary>
		/// Stays null unless setting the marquee style throws; later code checks for null to choose
		/// between the timer and the marquee.
		/// </summary>
		private System.Windows.Forms.Timer _progressTimer;
		private Button _cancelButton;
		private Button _goBackButton;
		private Button _retryButton;
		private ProgressBar _progressing;
		private TextLabel _activatingNotice;
		private Panel _errorPanel;
		private TextLabel _errorNotice;
		private ActionButton _details;
		private PictureBox _errorImage;
		private TextLabel _successLabel;

		public ActivateOnlinePanel(LicenseLimit2 limit)
			: base(limit)
		{
			InitializeComponent();
			try
			{
				_progressing.Style = ProgressBarStyle.Marquee;
			}
			catch
			{
				// A new WinForms timer starts disabled; StartActivation and OnRetryClick enable
				// it.
				_progressTimer = new System.Windows.Forms.Timer();
				_progressTimer.Interval = 1000;
				_progressTimer.Tick += new System.EventHandler(OnTimerTick);
			}
			_errorImage.Image = ImageResources.A();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			_progressing = new ProgressBar();
			_activatingNotice = new TextLabel();
			_errorPanel = new System.Windows.Forms.Panel();
			_errorImage = new System.Windows.Forms.PictureBox();
			_details = new ActionButton();
			_errorNotice = new TextLabel();
			_successLabel = new TextLabel();
			_errorPanel.SuspendLayout();
			SuspendLayout();
			// 
			// _progressing
			// 
			_progressing.Location = new System.Drawing.Point(146, 160);
			_progressing.Maximum = 10;
			_progressing.Name = "_progressing";
			_progressing.Size = new System.Drawing.Size(392, 23);
			_progressing.TabIndex = 0;
			// 
			// _activatingNotice
			// 
			_activatingNotice.AutoSize = true;
			_activatingNotice.BackColor = System.Drawing.Color.Transparent;
			_activatingNotice.Cursor = System.Windows.Forms.Cursors.Default;
			_activatingNotice.Location = new System.Drawing.Point(147, 131);
			_activatingNotice.Name = "_activatingNotice";
			_activatingNotice.Size = new System.Drawing.Size(0, 13);
			_activatingNotice.TabIndex = 1;
			_activatingNotice.A(null);
			_activatingNotice.A(true);
			// 
			// _errorPanel
			// 
			_errorPanel.BackColor = System.Drawing.Color.Transparent;
			_errorPanel.Controls.Add(_errorImage);
			_errorPanel.Controls.Add(_details);
			_errorPanel.Controls.Add(_errorNotice);
			_errorPanel.Location = new System.Drawing.Point(146, 212);
			_errorPanel.Name = "_errorPanel";
			_errorPanel.Size = new System.Drawing.Size(395, 116);
			_errorPanel.TabIndex = 3;
			_errorPanel.Visible = false;
			// 
			// _errorImage
			// 
			_errorImage.Location = new System.Drawing.Point(0, 0);
			_errorImage.Name = "_errorImage";
			_errorImage.Size = new System.Drawing.Size(48, 48);
			_errorImage.TabIndex = 6;
			_errorImage.TabStop = false;
			// 
			// _details
			// 
			_details.Location = new System.Drawing.Point(297, 88);
			_details.Name = "_details";
			_details.Size = new System.Drawing.Size(95, 25);
			_details.TabIndex = 5;
			_details.Text = "#UI_Details";
			_details.Click += new System.EventHandler(OnDetailsClick);
			// 
			// _errorNotice
			// 
			_errorNotice.Cursor = System.Windows.Forms.Cursors.Default;
			_errorNotice.Location = new System.Drawing.Point(54, 0);
			_errorNotice.Name = "_errorNotice";
			_errorNotice.Size = new System.Drawing.Size(341, 72);
			_errorNotice.TabIndex = 2;
			_errorNotice.Text = "#UI_ActivationOnlineErrors";
			_errorNotice.A(null);
			_errorNotice.A(true);
			// 
			// _successLabel
			// 
			_successLabel.AutoSize = true;
			_successLabel.BackColor = System.Drawing.Color.Transparent;
			_successLabel.Cursor = System.Windows.Forms.Cursors.Default;
			_successLabel.Location = new System.Drawing.Point(147, 131);
			_successLabel.Name = "_successLabel";
			_successLabel.Size = new System.Drawing.Size(115, 15);
			_successLabel.TabIndex = 4;
			_successLabel.Text = "#UI_ActivationSuccess";
			_successLabel.A(null);
			_successLabel.A(true);
			_successLabel.Visible = false;
			// 
			// ActivateOnlinePanel
			// 
			Controls.Add(_successLabel);
			Controls.Add(_errorPanel);
			Controls.Add(_activatingNotice);
			Controls.Add(_progressing);
			Name = "ActivateOnlinePanel";
			_errorPanel.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}

		protected override void DestroyHandle()
		{
			base.DestroyHandle();
			// The null check covers a handle destroyed before any activation started.
			if ((_session != null) && (!_session.A()))
			{
				_session.a();
			}
		}

		protected void StartActivation()
		{
			LicenseLimit2 the_limit = ((LicenseRecordSet)this).f() as LicenseLimit2;
			_activatingNotice.Text = ResourceText.A("UI_ActivatingOnlineNotice");
			// The same completion handler is registered on every attempt, including retries.
			_session = the_limit.A(((LicenseRecordSet)this).f().A(), true, (LicenseProfile)null, new System.EventHandler(OnActivationCompleted));
			// Only the timer needs enabling here, because a marquee bar animates by itself.
			if (_progressTimer != null)
			{
				_progressTimer.Enabled = true;
			}
		}

		protected internal override void CreateButtons()
		{
			// When this flag is true, Cancel reads Stop and Retry and Go Back begin hidden.
			if (((LicenseRecordSet)this).f())
			{
				_cancelButton = f("UI_Stop", 30);
			}
			else
			{
				_cancelButton = f("UI_Cancel", 30);
			}
			_cancelButton.Click += new System.EventHandler(OnCancelClick);
			_retryButton = f("UI_Retry");
			_retryButton.Click += new System.EventHandler(OnRetryClick);
			_retryButton.Visible = !((LicenseRecordSet)this).f();
			_goBackButton = f("UI_GoBack");
			_goBackButton.Click += new System.EventHandler(OnGoBackClick);
			_goBackButton.Visible = !((LicenseRecordSet)this).f();
			((LicenseRecordSet)this).f().CancelButton = _cancelButton;
			((LicenseRecordSet)this).f().AcceptButton = _retryButton;
		}

		private void OnActivationCompleted(object sender, System.EventArgs e)
		{
			// Once the panel has been removed from its parent, the result is ignored and no
			// controls are touched.
			if (Parent == null)
			{
				return;
			}
			// Two outcomes end the panel directly, and any value not listed shows the error panel.
			switch (_session.bdt())
			{
			case KeyFormat.T:
				BeginInvoke(new System.Windows.Forms.MethodInvoker(ShowSuccess));
				break;
			case KeyFormat.bdt:
				f(LicenseResult.b);
				break;
			case KeyFormat.t:
				f(LicenseResult.c);
				break;
			default:
				BeginInvoke(new System.Windows.Forms.MethodInvoker(ShowError));
				break;
			}
		}

		private void ShowSuccess()
		{
			TriState the_property = TriState.FromState(LicenseTier.A);
			f(the_property, _successLabel, _progressing, _cancelButton, _activatingNotice);
			bbf();
			// The new OK button becomes the accept button and takes focus, so pressing Enter
			// confirms.
			Button button = f("UI_OK");
			button.Click += new System.EventHandler(OnOkClick);
			((LicenseRecordSet)this).f().AcceptButton = button;
			button.Select();
		}

		private void ShowError()
		{
			// The label returns from Stop to Cancel after a failure; OnRetryClick sets it back to
			// Stop.
			_cancelButton.Text = ResourceText.A("UI_Cancel");
			f(TriState.FromState(LicenseTier.a), _errorPanel, _retryButton, _goBackButton);
			_retryButton.Select();
			// Blocks style stops the marquee; OnRetryClick restores it when no timer exists.
			_progressing.Style = ProgressBarStyle.Blocks;
		}

		private void OnRetryClick(object sender, System.EventArgs e)
		{
			_cancelButton.Text = ResourceText.A("UI_Stop");
			f(TriState.FromState(LicenseTier.B), _errorPanel, _retryButton, _goBackButton);
			if (_progressTimer != null)
			{
				_progressTimer.Enabled = true;
			}
			else
			{
				_progressing.Style = ProgressBarStyle.Marquee;
			}
			StartActivation();
		}

		private void OnDetailsClick(object sender, System.EventArgs e)
		{
			LicenseErrorArgs the_probe = new LicenseErrorArgs(((LicenseRecordSet)this).f().E(), MainForm.A(), MainForm.A().A());
			ContextProvider.A(the_probe);
			if (the_probe.A())
			{
				return;
			}
			// The error dialog lists just one server context, the one taken from MainForm.
			LicenseContext[] orderedServers = new LicenseContext[1] {
				MainForm.A().A()
			};
			ErrorDetails the_details = new ErrorDetails(orderedServers);
			base.f(new ErrorDialogRequest(null, null, ResourceText.A("UI_ErrorsConnectingToServer"), the_details, true), (LicenseResultHandler)null);
		}

		private void OnOkClick(object sender, System.EventArgs e)
		{
			f(LicenseResult.Success);
		}

		private void OnCancelClick(object sender, System.EventArgs e)
		{
			if (_session.A())
			{
				f(LicenseResult.b);
			}
			else
			{
				_session.a();
			}
		}

		private void OnTimerTick(object sender, System.EventArgs e)
		{
			// With Maximum 10 and one tick per second, the value climbs from 0 to 10 over ten
			// seconds, then resets, so the bar loops.
			_progressing.Increment(1);
			if (_progressing.Value == _progressing.Maximum)
			{
				_progressing.Value = _progressing.Minimum;
			}
			if (_session.A())
			{
				_progressTimer.Enabled = false;
				_progressing.Value = _progressing.Minimum;
			}
		}

		private void OnGoBackClick(object sender, System.EventArgs e)
		{
			f(LicenseResult.b);
		}

		protected internal override void OnSafeToChange(bool safeToChange)
		{
			base.OnSafeToChange(safeToChange);
			// The base handler runs first, and activation starts only when yo is true and the
			// change is reported safe.
			if ((yo) && safeToChange)
			{
				StartActivation();
			}
		}
	}
}
