/*
 * Two wizard panels handle license deactivation. DeactivationPanel shows a notice, a machine
 * warning and, when any product limit lists machines, a server notice. Its Deactivate button asks
 * for confirmation and then opens DoDeactivationPanel, whose result becomes this panel's result.
 * DoDeactivationPanel runs two rounds of per-limit requests, first with LicenseState.Idle and then
 * with LicenseState.Running. OnDeactivate callbacks, which may run on other threads, share
 * _limitProviders, _resultType and _hasFailure under a lock on the panel. When a round has no
 * requests left pending, the panel starts the next round, shows the failure view or shows the
 * completion view, each through Invoke on the UI thread.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Security;

namespace Zenvatra.MatrixLibrary.Licensing
{
	#region DeactivationPanel

	/// <summary>
	/// Provides a panel for deactivating a license.
	/// </summary>
	class DeactivationPanel : LicensePanelBase
	{
		#region Private Fields

		private TextLabel _activateTitle;
		private TextLabel _notice;
		private TextLabel _warning;
		private IconPictureBox _serverNoticeIcon;
		private TextLabel _serverNotice;
		/// <summary>
		/// The validator attributes of this license set the title and the server notice, and the
		/// license is handed on to DoDeactivationPanel.
		/// </summary>
		private LicenseMode _license;

		#endregion

		#region Public Constructors
		/// <summary>
		/// Initializes a new instance of the 
		/// <see cref="DeactivationPanel"/> class. 
		/// </summary>
		/// <param name="license">The license to deactivate.</param>
		public DeactivationPanel(LicenseMode license) : base(null)
		{
			_license = license;
			InitializeComponent();
		}
		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Releases the unmanaged resources used by the 
		/// <see cref="DeactivationPanel"/> class and 
		/// optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; 
		/// false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initialize view components
		/// </summary>
		private void InitializeComponent()
		{
			this._activateTitle = new TextLabel();
			this._notice = new TextLabel();
			this._warning = new TextLabel();
            this._serverNotice = new TextLabel();
            this._serverNoticeIcon = new IconPictureBox();
			this.ContentPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// ContentPanel
			// 
			this.SidePanel.Location = new Point(0, 0);
            this.SidePanel.Size = new Size(170, 421);
			this.ContentPanel.Controls.Add(this._serverNoticeIcon);
            this.ContentPanel.Controls.Add(this._serverNotice);
			this.ContentPanel.Controls.Add(this._warning);
			this.ContentPanel.Controls.Add(this._notice);
			this.ContentPanel.Controls.Add(this._activateTitle);
			this.ContentPanel.Location = new Point(170, 0);
            this.ContentPanel.Size = new Size(514, 421);

			// 
			// _activateTitle
			// 
			this._activateTitle.AutoSize = true;
			this._activateTitle.BackColor = Color.Transparent;
			this._activateTitle.Cursor = Cursors.Default;
			this._activateTitle.Location = new Point(16, 16);
			this._activateTitle.Name = "_activateTitle";
			this._activateTitle.Size = new Size(99, 15);
			this._activateTitle.TabIndex = 0;
			this._activateTitle.Text = "#UI_DeactivateTitle";
			this._activateTitle.SetTextBackColor(null);
			this._activateTitle.UseMnemonic = false;
			// 
			// _notice
			// 
			this._notice.BackColor = Color.Transparent;
			this._notice.Cursor = Cursors.Default;
			this._notice.Location = new Point(16, 51);
			this._notice.Name = "_notice";
			this._notice.Size = new Size(482, 117);
			this._notice.TabIndex = 0;
			this._notice.SetTextBackColor(null);
			this._notice.UseMnemonic = true;
			// 
			// _warning
			// 
			this._warning.BackColor = Color.Transparent;
			this._warning.Cursor = Cursors.Default;
			this._warning.Location = new Point(16, 357);
			this._warning.Name = "_warning";
			this._warning.Size = new Size(482, 48);
			this._warning.TabIndex = 13;
			this._warning.Text = "#UI_DeactivationMachineWarning";
			this._warning.TextAlign = ContentAlignment.BottomLeft;
			this._warning.SetTextBackColor(null);
			this._warning.UseMnemonic = false;
            // 
            // _serverNotice
            // 
            this._serverNotice.BackColor = Color.Transparent;
            this._serverNotice.Cursor = Cursors.Default;
            this._serverNotice.Location = new Point(38, 168);
            this._serverNotice.Name = "_serverNotice";
            this._serverNotice.Size = new Size(460, 40);
            this._serverNotice.TabIndex = 14;
            this._serverNotice.Text = "#UI_DeactivationServerNotice";
            this._serverNotice.SetTextBackColor(null);
            this._serverNotice.UseMnemonic = false;
            this._serverNotice.Visible = false;
            // 
            // _serverNoticeIcon
            // 
            this._serverNoticeIcon.BackColor = Color.Transparent;
            this._serverNoticeIcon.Location = new Point(16, 168);
            this._serverNoticeIcon.Name = "_serverNoticeIcon";
            this._serverNoticeIcon.UseParentBackground(false);
            this._serverNoticeIcon.Size = new Size(16, 16);
            this._serverNoticeIcon.TabIndex = 15;
            this._serverNoticeIcon.TabStop = false;
            this._serverNoticeIcon.Visible = false;
			// 
			// DeactivationPanel
			// 
			this.Name = "DeactivationPanel";
			this.ContentPanel.ResumeLayout(false);
			this.ContentPanel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the license.
		/// </summary>
		public LicenseMode License
		{
			get { return _license; }
		}
		#endregion
		#region Protected Overridden Methods

		/// <summary>
		/// Initializes the panel.
		/// </summary>
		/// <param name="context">Panel context</param>
		protected internal override void ApplyLicenseState(LicenseContext context)
		{
			base.ApplyLicenseState(context);
            // Only the first entry's ProductName becomes the title, and only when the array is
            // non-empty and the name is set.
            LicenseLimit[] products = _license.Validator.GetAttributes(typeof(LicenseLimit2), true);

            if (products != null && products.Length > 0 && ((LicenseLimit2)products[0]).ProductName != null)
                SetTitle(LicenseHelper.GetString(((LicenseLimit2)products[0]).ProductName));

            // The server notice and its icon start hidden. They become visible if any limit has at
            // least one machine; if none does, they stay hidden.
            foreach (LicenseLimit2 product in products)
            {
                if (product.Machines.Count > 0)
                {
                    _serverNoticeIcon.Visible = true;
                    _serverNoticeIcon.Image = ImageResources.FourteenthImage();
                    _serverNotice.Visible = true;
                }
            }
        }

		/// <summary>
		/// Opens the activation information panel.
		/// </summary>
		protected virtual void StartDeactivation()
		{
			// Reached from the "tell me more" link. The attribute is cast with "as", so an
			// attribute of another type is passed as null.
			base.OpenPanel(new ActivationInfoPanel((_license.Validator.GetAttribute(typeof(LicenseLimit2), true) as LicenseLimit2)
				, false), null);
		}

        /// <summary>
        /// Binds the controls of the view.
        /// </summary>
        protected internal override void BindControls()
        {
            // The notice is built from the UI_DeactivationNotice resource with the product name as
            // its argument.
            _notice.Text = ResourceText.FormatString("UI_DeactivationNotice", Form.Context.Product.Name);

            Button button = CreateButton("#UI_Cancel", 30);
            button.Click += new EventHandler(CancelClick);
            // As the form's CancelButton, pressing Escape runs CancelClick.
            MainForm.CancelButton = button;

            button = CreateButton("#UI_Deactivate");
            button.Click += new EventHandler(DeactivateClick);
            // As the AcceptButton, pressing Enter leads to the confirmation prompt, not straight
            // to deactivation.
            MainForm.AcceptButton = button;

            Label label = CreateLabel("UI_TellMeMoreActivation", "#", ImageResources.TenthImage());
            label.Click += new EventHandler(TellMeMoreClick);

            // The license agreement link is added only when the license has an agreement.
            if (_license.LicenseAgreement != null)
            {
                label = CreateLabel("UI_LicenseAgreement", "#", ImageResources.NinthImage());
                label.Click += new EventHandler(LicenseClick);
            }
        }

        private void DeactivateClick(object sender, EventArgs e)
        {
            // DoDeactivationPanel opens only on Yes, and its result comes back through
            // OnDeactivateResult.
            if (ShowMessage(ResourceText.FormatString("UI_DeactivationConfirmation", Form.Context.Product.Name),
                "UI_ValidationNoticeTitle", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                OpenPanel(new DoDeactivationPanel(_license), OnDeactivateResult, true);
        }

        private void OnDeactivateResult(LicenseResult result)
        {
            // The child panel's result is passed on unchanged as this panel's result.
            OnPanelResult(result);
        }

        private void CancelClick(object sender, EventArgs e)
        {
            OnPanelResult(LicenseResult.Cancel);
        }

        private void TellMeMoreClick(object sender, EventArgs e)
        {
            StartDeactivation();
        }
		/// <summary>
		/// Applies the current font to the panel.
		/// </summary>
		protected internal override void ApplyFontScaling()
		{
			base.ApplyFontScaling();
            // Set after base scaling, so the title stays 5 points larger than the current panel
            // font and bold.
            _activateTitle.Font = new Font(Font.FontFamily, Font.Size + 5, FontStyle.Bold);
		}

        private void LicenseClick(object sender, EventArgs e)
        {
            ShowLicenseAgreement();
        }

        /// <summary>
        /// Displays the product's license agreement.
        /// </summary>
        protected override void ShowLicenseAgreement()
        {
            // PurchaseMessage gets the string form of the hash that LicenseHelper.ComputeHash
            // computes over the agreement and the form resources.
            string value = LicenseHelper.ComputeHash(_license.LicenseAgreement, MainForm.Resources).ToString();

            base.OpenPanel(new PurchaseMessage(value, null), null);
        }
		#endregion
	}
	#endregion

	#region DoDeactivationPanel
	/// <summary>
	/// Provides a panel that performs the deactivation of a license.
	/// </summary>
	class DoDeactivationPanel : LicenseRecordSet
	{

		#region Private Fields

		/// <summary>
		/// Created only when the marquee style cannot be set. It then animates the bar by hand.
		/// </summary>
		private System.Windows.Forms.Timer _timer;
		private TextLabel _deactivatingNotice;
		private System.Windows.Forms.ProgressBar _progressing;
		private ActivationPanel _completePanel;
		private TextLabel _completeNotice;
		private IconPictureBox _completeIcon;
        private ActionButton _details;
        /// <summary>
        /// Phase marker: Idle while the first round of requests runs, Running during the second.
        /// OnDeactivate reads it to choose the next step.
        /// </summary>
        private LicenseState _resultType;

		private LicenseMode _license;
        /// <summary>
        /// One slot per limit attribute, holding pending sessions. A slot is set to null as its
        /// session finishes, and slots for skipped limits stay null.
        /// </summary>
        private LicenseSession[] _limitProviders;
        /// <summary>
        /// Set by any session that does not succeed and never cleared. It decides whether OK
        /// reports Fail or Success, and whether BindControls adds an OK button.
        /// </summary>
        private bool _hasFailure;

		#endregion

		#region Public Constructors
		/// <summary>
		/// Initializes a new instance of the 
		/// <see cref="DoDeactivationPanel"/> class. 
		/// </summary>
		/// <param name="license">The license to deactivate.</param>
		public DoDeactivationPanel(LicenseMode license) : base(null)
		{
			_license = license;
			InitializeComponent();
			// If setting the Marquee style throws, the catch falls back to a 500 ms timer that
			// steps the bar.
			try
			{
				_progressing.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			}
			catch
			{
				_timer = new System.Windows.Forms.Timer();
				_timer.Interval = 500;
				_timer.Tick += new EventHandler(TimerTick);
			}
		}
		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Releases the unmanaged resources used by the 
		/// <see cref="DoDeactivationPanel"/> class and 
		/// optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; 
		/// false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initialize view components
		/// </summary>
		private void InitializeComponent()
		{
			this._deactivatingNotice = new TextLabel();
			this._progressing = new System.Windows.Forms.ProgressBar();
			this._completePanel = new ActivationPanel();
			this._details = new ActionButton();
			this._completeNotice = new TextLabel();
			this._completeIcon = new IconPictureBox();
			this._completePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _deactivatingNotice
			// 
			this._deactivatingNotice.AutoSize = true;
			this._deactivatingNotice.BackColor = Color.Transparent;
			this._deactivatingNotice.Cursor = Cursors.Default;
			this._deactivatingNotice.Location = new Point(115, 133);
			this._deactivatingNotice.Name = "_deactivatingNotice";
			this._deactivatingNotice.Size = new Size(118, 15);
			this._deactivatingNotice.TabIndex = 6;
			this._deactivatingNotice.Text = "#UI_DeactivatingNotice";
			this._deactivatingNotice.SetTextBackColor(null);
			this._deactivatingNotice.UseMnemonic = true;
			// 
			// _progressing
			// 
			this._progressing.Location = new System.Drawing.Point(113, 159);
			this._progressing.Maximum = 10;
			this._progressing.Name = "_progressing";
			this._progressing.Size = new System.Drawing.Size(465, 23);
			this._progressing.TabIndex = 5;
			// 
			// _completePanel
			// 
			this._completePanel.Controls.Add(this._details);
			this._completePanel.Controls.Add(this._completeNotice);
			this._completePanel.Controls.Add(this._completeIcon);
			this._completePanel.Location = new Point(113, 130);
			this._completePanel.Name = "_completePanel";
			this._completePanel.InvertLayout = true;
			this._completePanel.Size = new Size(465, 165);
			this._completePanel.TabIndex = 9;
			this._completePanel.Visible = false;
			// 
			// _details
			// 
			this._details.Location = new Point(346, 117);
			this._details.Name = "_details";
			this._details.Size = new Size(100, 25);
			this._details.TabIndex = 5;
			this._details.Text = "&Details...";
			this._details.Visible = false;
			this._details.Click += new EventHandler(_details_Click);
			// 
			// _completeNotice
			// 
			this._completeNotice.BackColor = Color.Transparent;
			this._completeNotice.Cursor = Cursors.Default;
			this._completeNotice.Location = new Point(70, 16);
			this._completeNotice.Name = "_completeNotice";
			this._completeNotice.Size = new Size(376, 78);
			this._completeNotice.TabIndex = 1;
			this._completeNotice.Text = "#UI_DeactivationCompleteNotice";
			this._completeNotice.SetTextColors(new string[] { "GlassPanelText" });
			this._completeNotice.SetTextBackColor(null);
			this._completeNotice.UseMnemonic = true;
			// 
			// _completeIcon
			// 
			this._completeIcon.BackColor = Color.Transparent;
			this._completeIcon.Location = new Point(16, 16);
			this._completeIcon.Name = "_completeIcon";
            this._completeIcon.UseParentBackground(false);
			this._completeIcon.Size = new Size(48, 48);
			this._completeIcon.TabIndex = 0;
			this._completeIcon.TabStop = false;
			// 
			// DoDeactivationPanel
			// 
			this.Controls.Add(this._completePanel);
			this.Controls.Add(this._deactivatingNotice);
			this.Controls.Add(this._progressing);
			this.Name = "DoDeactivationPanel";
			this._completePanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the license.
		/// </summary>
		public LicenseMode License
		{
			get { return _license; }
		}
		#endregion
		#region Protected Overridden Methods
		/// <summary>
		/// Initializes the panel.
		/// </summary>
		/// <param name="context">Panel context</param>
		protected internal override void ApplyLicenseState(LicenseContext context)
		{
            base.ApplyLicenseState(context);
            _completeIcon.Image = ImageResources.SecondImage();
		}

		/// <summary>
		/// Binds the controls of the view.
		/// </summary>
		protected internal override void BindControls()
		{
			// The fallback timer runs only while the panel is active.
			if(IsActive && _timer != null)
				_timer.Enabled = true;

			// When controls are bound again after a failure, the OK button is recreated.
			if(_hasFailure)
			{
				Button button = CreateButton("UI_OK");
				button.Click += new EventHandler(OkClick);
			}
		}

        /// <summary>
        /// Starts the deactivation requests.
        /// </summary>
        /// <param name="safeToChange">true if it is safe to change the panel; otherwise, false.</param>
        protected internal override void ProcessTasks(bool safeToChange)
        {
            base.ProcessTasks(safeToChange);

            // Requests start only when the panel is active and the caller says changing it is
            // safe.
            if (IsActive && safeToChange)
            {
                LicenseLimit[] licenses = _license.Validator.GetAttributes(typeof(LicenseLimit2), true);

                // With no limits there is nothing to deactivate, so the panel finishes at once
                // with Complete.
                if (licenses == null || licenses.Length == 0)
                {
                    OnPanelResult(LicenseResult.Complete);
                    return;
                }

                _limitProviders = new LicenseSession[licenses.Length];

                int index = 0;

                try
                {
                    // The lock is held while the array fills. A callback that arrives early waits
                    // here, so it cannot mistake slots not yet filled for finished ones and end
                    // the round too soon.
                    Monitor.Enter(this);

                    _resultType = LicenseState.Idle;

                    foreach (LicenseLimit2 license in licenses)
                    {
                        // Requests go only to limits that are still locked or marked
                        // ActivateAllWithRequest. The rest leave their slot null.
                        if (!license.IsLicenseUnlocked || license.ActivateAllWithRequest)
                            _limitProviders[index++] = license.Limit(MainForm.Resources, true, LicenseState.Idle, new EventHandler(OnDeactivate));
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Adds a centered label for the limit to the completion panel. It returns early if a
        /// control already carries this limit as its Tag, so repeat calls add nothing.
        /// </summary>
        private void OnDeactivate(LicenseLimit2 limit)
        {
            foreach (Control control in _completePanel.Controls)
            {
                if (control.Tag == limit)
                    return;
            }

            int top = _completeNotice.Bottom + 8;
            string value = MainForm.Resources.GetString(limit);

            TextLabel label = new TextLabel();
            label.Font = new Font("Lucida Console", 12);
            label.ForeColor = GetColor(Color.Black, "GlassPanelHighlightText", "GlassPanelText");
            label.SetBounds(16, top, 433, 21);
            label.BackColor = Color.Transparent;
            label.Text = value;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Tag = limit;
            top = label.Bottom + 8;
            _completePanel.Controls.Add(label);
            // The panel grows by 29 pixels: the label's 21-pixel height plus an 8-pixel gap.
            _completePanel.Height += 29;
        }

        private void OnDeactivate(object sender, EventArgs e)
        {
            LicenseSession result = sender as LicenseSession;

            // A single session that did not succeed marks the whole deactivation as failed.
            if (result.ResultType != KeyFormat.Succeeded)
                _hasFailure = true;

            bool safeToNotify = true;
            bool complete = false;

            try
            {
                Monitor.Enter(this);

                // Clears the slot of the reporting session, and any other non-null slot means
                // requests are still pending. For example, with three sessions the first two
                // callbacks see one left, and the third finds all null and goes on.
                for (int i = 0; i < _limitProviders.Length; i++)
                {
                    if (_limitProviders[i] == result)
                    {
                        _limitProviders[i] = null;
                        complete = true;
                    }
                    else if (_limitProviders[i] != null)
                        safeToNotify = false;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }

            // A sender not found in the array, such as one already cleared, is ignored.
            if (!complete)
                return;

            if (safeToNotify)
            {
                // The first round has ended. A failure shows the failure view; otherwise the phase
                // becomes Running and the same limits are requested again, refilling the array
                // from slot 0.
                if (_resultType == LicenseState.Idle)
                {
                    if (_hasFailure)
                        Invoke(new MethodInvoker(OnDeactivateFailed));
                    else
                    {
                        _resultType = LicenseState.Running;

                        int index = 0;

                        foreach (LicenseLimit2 license in _license.Validator.GetAttributes(typeof(LicenseLimit2), true))
                        {
                            if (!license.IsLicenseUnlocked || license.ActivateAllWithRequest)
                                _limitProviders[index++] = license.Limit(MainForm.Resources, true, _resultType, new EventHandler(OnDeactivate));
                        }
                    }
                }
                else
                {
                    // The second round has ended. The completion view is shown even if that round
                    // failed, but OK then reports Fail.
                    Invoke(new MethodInvoker(OnDeactivated));
                }
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // Increases the value by one each tick and wraps it to Minimum at Maximum (10). At 500
            // ms per tick, one cycle takes 5 seconds.
            _progressing.Increment(1);

            if (_progressing.Value >= _progressing.Maximum)
                _progressing.Value = _progressing.Minimum;
        }

        private void OnDeactivateFailed()
        {
            _completeNotice.Text = ResourceText.FormatString("UI_DeactivationFailedNotice");
            _completeIcon.Image = ImageResources.FirstImage();
            // Centers the result panel vertically in the parent.
            _completePanel.Top = (Parent.Height - _completePanel.Height) / 2;
            // Puts the Details button 24 pixels above the panel's bottom edge. For example, with a
            // height of 165 and a button height of 25, its top is 116.
            _details.Top = _completePanel.Height - _details.Height - 24;

            // _details is passed to CrossFade only here, never in OnDeactivated.
            CrossFade(TriState.FromState(LicenseTier.Blend), _completePanel, _progressing, _deactivatingNotice, _details);

            HideProgressBar();

            Button button = CreateButton("UI_OK");
            button.Click += new EventHandler(OkClick);
        }

        private void OnDeactivated()
        {
            _completePanel.Top = (Parent.Height - _completePanel.Height) / 2;

            // Only limits marked ActivateAllWithRequest get a label line on the completion panel.
            foreach (LicenseLimit2 limit in _license.Validator.GetAttributes(typeof(LicenseLimit2), true))
            {
                if (limit.ActivateAllWithRequest)
                    OnDeactivate(limit);
            }

            CrossFade(TriState.FromState(LicenseTier.Blend), _completePanel, _progressing, _deactivatingNotice);

            HideProgressBar();

            Button okButton = CreateButton("UI_OK");
            okButton.Click += new EventHandler(OkClick);
            // OK becomes the accept button and takes focus, so Enter closes the panel.
            Form.AcceptButton = okButton;
            okButton.Select();

            Button copyButton = CreateButton("UI_CopyToClipboard");
            copyButton.Click += new EventHandler(CopyClick);
        }

        private void CopyClick(object sender, EventArgs e)
        {
            try
            {
                StringBuilder details = new StringBuilder();
                LicenseLimit[] limits = _license.Validator.GetAttributes(typeof(LicenseLimit2), true);

                // Writes one line for every limit attribute, not only the ones that were
                // requested, and ends each line with a newline.
                for (int i = 0; i < limits.Length; i++)
                {
                    LicenseLimit2 limit = (LicenseLimit2)limits[i];

                    details.Append(MainForm.Resources.GetString(limit));
                    details.Append(Environment.NewLine);
                }

                AddressValidator.SetData(DataFormats.Text, details.ToString());

                ShowMessage("UI_DetailsCopied", "UI_DetailsCopiedTitle", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any exception from building or setting the text is reported here instead of
                // escaping the click handler.
                MessageBoxHelper.ReportError(ex);
            }
        }

        private void OkClick(object sender, EventArgs e)
        {
            OnPanelResult(_hasFailure ? LicenseResult.Fail : LicenseResult.Success);
        }

        private void _details_Click(object sender, EventArgs e)
        {
            LicenseErrorArgs args = new LicenseErrorArgs(MainForm.Resources.Context, MainForm.Resources, MainForm.Resources.Context);
            // Listeners are notified first, and the error dialog opens only if none of them marks
            // the args handled.
            ContextProvider.Notify(args);

            if (!args.Handled)
            {
                string msg = _completeNotice.Text;
                // The dialog shows the current notice text, and its result goes to
                // OnFailureOkClick.
                OpenPanel(new ErrorDialogRequest(null, null, msg, new ErrorDetails(new global::LicenseContext[] { MainForm.Resources.Context }), true), new LicenseResultHandler(OnFailureOkClick));
            }
        }

        private void OnFailureOkClick(LicenseResult result)
        {
            // Whatever the dialog returns, this panel finishes with Fail.
            OnPanelResult(LicenseResult.Fail);
        }
		#endregion
	}
	#endregion
}
