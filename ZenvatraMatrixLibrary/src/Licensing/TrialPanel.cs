/*
 * Shows the trial-phase licensing screen, with per-feature usage status and an extension button on
 * the side, and either a trial image or the product title, company and version in the content
 * area. ApplyContext fills the content from the license state and product context.
 * ConfigureButtons then wires the dialog buttons, builds status labels and progress bars, and may
 * start a one-second countdown that keeps Try disabled. The remaining count is written to the
 * key's properties under "TrialDelay", so a panel configured again for the same key continues from
 * the stored count instead of the state's default.
 */
#region Using Directives

using Zenvatra.MatrixLibrary;
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

#endregion

namespace Zenvatra.MatrixLibrary.Licensing
{
	/// <summary>Represents the panel displayed during the trial phase.</summary>
	internal class TrialPanel : LicensePanelBase
	{
		#region Fields

		private IconPictureBox _trialImage;
		private TextLabel _productLabel;
		private ActionButton _extend;
		private TextLabel _versionLabel;
		private TextLabel _companyLabel;
		private StatusPanel _statusPanel;
		private TextLabel _warningLabel;
		/// <summary>
		/// Created only when a trial delay is configured, so Dispose and OnParentChanged must allow
		/// for null.
		/// </summary>
		private Timer _delayTimer;
		/// <summary>
		/// Seconds left before Try may be enabled; decremented once per tick.
		/// </summary>
		private Int32 _delay;
		/// <summary>
		/// Assigned in ConfigureButtons from the button looked up by name, so it is null before
		/// that call.
		/// </summary>
		private ActionButton _tryButton;

		#endregion

		public TrialPanel(LicenseState limit)
			: base(limit)
		{
			InitializeComponent();
		}

		protected override void Dispose(Boolean disposing)
		{
			if (this._delayTimer != null)
			{
				this._delayTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer

		private void InitializeComponent()
		{
			TextStyle productStyle = new TextStyle();
			TextStyle warningStyle = new TextStyle();
			this._trialImage = new IconPictureBox();
			this._productLabel = new TextLabel();
			this._extend = new ActionButton();
			this._companyLabel = new TextLabel();
			this._versionLabel = new TextLabel();
			this._statusPanel = new StatusPanel();
			this._warningLabel = new TextLabel();
			this.SidePanel.SuspendLayout();
			this.ContentPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// SidePanel
			// 
			this.SidePanel.Controls.Add(this._statusPanel);
			this.SidePanel.Controls.Add(this._extend);
			this.SidePanel.Location = new System.Drawing.Point(0, 0);
			this.SidePanel.Size = new System.Drawing.Size(170, 421);
			this.SidePanel.Controls.SetChildIndex(this._extend, 0);
			this.SidePanel.Controls.SetChildIndex(this._statusPanel, 0);
			// 
			// ContentPanel
			// 
			this.ContentPanel.Controls.Add(this._warningLabel);
			this.ContentPanel.Controls.Add(this._versionLabel);
			this.ContentPanel.Controls.Add(this._companyLabel);
			this.ContentPanel.Controls.Add(this._productLabel);
			this.ContentPanel.Controls.Add(this._trialImage);
			this.ContentPanel.Location = new System.Drawing.Point(170, 0);
			this.ContentPanel.Size = new System.Drawing.Size(514, 421);
			// 
			// _trialImage
			// 
			this._trialImage.BackColor = System.Drawing.Color.Transparent;
			this._trialImage.Dock = DockStyle.Fill;
			this._trialImage.Location = new System.Drawing.Point(0, 0);
			this._trialImage.Name = "_trialImage";
			this._trialImage.SetFrame(false);
			this._trialImage.Size = new System.Drawing.Size(514, 421);
			this._trialImage.SizeMode = PictureBoxSizeMode.CenterImage;
			this._trialImage.TabIndex = 0;
			this._trialImage.TabStop = false;
			// 
			// _productLabel
			// 
			this._productLabel.BackColor = System.Drawing.Color.Transparent;
			this._productLabel.Cursor = Cursors.Default;
			productStyle.SetPadding(8);
			this._productLabel.SetStyle(productStyle);
			this._productLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((Byte)(0)));
			this._productLabel.Location = new System.Drawing.Point(40, 48);
			this._productLabel.Name = "_productLabel";
			this._productLabel.Size = new System.Drawing.Size(452, 87);
			this._productLabel.TabIndex = 1;
			this._productLabel.Text = "Product Title";
			this._productLabel.TextAlign = ContentAlignment.BottomLeft;
			this._productLabel.SetToolTip((String)null);
			this._productLabel.SetMultiline(false);
			// 
			// _extend
			// 
			this._extend.Anchor = (((AnchorStyles.Bottom | AnchorStyles.Left)));
			this._extend.Location = new System.Drawing.Point(20, 364);
			this._extend.Name = "_extend";
			this._extend.Size = new System.Drawing.Size(130, 23);
			this._extend.TabIndex = 3;
			this._extend.Text = "#UI_EnterExtensionCode";
			this._extend.Click += new EventHandler(this.ExtendOnClick);
			// 
			// _companyLabel
			// 
			this._companyLabel.BackColor = System.Drawing.Color.Transparent;
			this._companyLabel.Cursor = Cursors.Default;
			this._companyLabel.Location = new System.Drawing.Point(195, 135);
			this._companyLabel.Name = "_companyLabel";
			this._companyLabel.Size = new System.Drawing.Size(184, 39);
			this._companyLabel.TabIndex = 3;
			this._companyLabel.Text = "Company";
			this._companyLabel.TextAlign = ContentAlignment.BottomLeft;
			this._companyLabel.SetToolTip((String)null);
			this._companyLabel.SetMultiline(true);
			// 
			// _versionLabel
			// 
			this._versionLabel.BackColor = System.Drawing.Color.Transparent;
			this._versionLabel.Cursor = Cursors.Default;
			this._versionLabel.Location = new System.Drawing.Point(195, 174);
			this._versionLabel.Name = "_versionLabel";
			this._versionLabel.Size = new System.Drawing.Size(184, 23);
			this._versionLabel.TabIndex = 4;
			this._versionLabel.Text = "3.0 R24";
			this._versionLabel.SetToolTip((String)null);
			this._versionLabel.SetMultiline(false);
			// 
			// _statusPanel
			// 
			this._statusPanel.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left));
			this._statusPanel.BackColor = System.Drawing.Color.Transparent;
			this._statusPanel.Location = new System.Drawing.Point(20, 141);
			this._statusPanel.Name = "_statusPanel";
			this._statusPanel.Size = new System.Drawing.Size(130, 217);
			this._statusPanel.TabIndex = 4;
			// 
			// _warningLabel
			// 
			this._warningLabel.BackColor = System.Drawing.Color.Transparent;
			this._warningLabel.Cursor = Cursors.Default;
			warningStyle.SetAutoColor(false);
			this._warningLabel.SetStyle(warningStyle);
			this._warningLabel.Location = new System.Drawing.Point(19, 321);
			this._warningLabel.Name = "_warningLabel";
			this._warningLabel.Size = new System.Drawing.Size(482, 84);
			this._warningLabel.TabIndex = 4;
			this._warningLabel.Text = "#UI_CopyrightWarning";
			this._warningLabel.TextAlign = ContentAlignment.BottomLeft;
			this._warningLabel.SetToolTip((String)null);
			this._warningLabel.SetMultiline(false);
			// 
			// TrialPanel
			// 
			this.Name = "TrialPanel";
			this.SidePanel.ResumeLayout(false);
			this.ContentPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		protected internal override void ApplyContext(LicenseContext context)
		{
			base.ApplyContext(context);

			// The result of the as-cast is used without a null check, so the limit must be a
			// LicenseState.
			LicenseState state = this.GetLimit() as LicenseState;

			if (state.SideImage() != null)
			{
				this.SetSideImage(LicenseHelper.LoadImage(state.SideImage()));
			}

			if (state.TrialImage() != null)
			{
				this._trialImage.Image = LicenseHelper.LoadImage(state.TrialImage());
			}

			// Also null when an image path was set but LoadImage returned nothing, in which case
			// the text labels are shown instead.
			if (this._trialImage.Image == null)
			{
				this._trialImage.Visible = false;
				this._productLabel.Text = context.Product().Title();

				if (context.Product().Company() != null)
				{
					this._companyLabel.Text = context.Product().Company();
				}
				else
				{
					this._companyLabel.Visible = false;
				}

				this._versionLabel.Text = ResourceText.GetString("UI_Version") + ": " + context.Product().Version();
			}
			else
			{
				this._productLabel.Visible = false;
				this._companyLabel.Visible = false;
				this._versionLabel.Visible = false;
				this._warningLabel.Visible = false;
			}
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			// Stops the countdown once the panel is removed, so ticks no longer decrement the
			// stored TrialDelay.
			if (this.Parent == null && this._delayTimer != null)
			{
				this._delayTimer.Stop();
			}
		}

		protected internal override void ConfigureButtons()
		{
			// Cancel
			Button button = this.ByName("#UI_Cancel", 30);
			button.Click += new EventHandler(this.CancelOnClick);
			this.MainForm.CancelButton = button;

			// Try
			this._tryButton = this.ByName("#UI_Try") as ActionButton;
			this._tryButton.Click += new EventHandler(this.TryOnClick);
			this.MainForm.AcceptButton = this._tryButton;

			LicenseState state = this.GetLimit() as LicenseState;

			// Register
			if (state.CanRegister() && state.License().Limits().Find(typeof(RegistrationService), true) != null)
			{
				button = this.ByName("UI_Register");
				button.Click += new EventHandler(this.RegisterOnClick);
			}

			// When no trial is allowed, Try stays disabled and no countdown starts.
			if (!state.CanTry(this.MainForm.GetKey()))
			{
				this._tryButton.Enabled = false;
			}
			else if (state.TrialDelay() > 0)
			{
				// A count persisted by an earlier countdown takes precedence; the cast below
				// requires it to be a boxed Int32, which DelayTimerOnTick always stores.
				Object trialDelay = this.MainForm.GetKey().GetProperties()["TrialDelay"];

				if (trialDelay == null)
				{
					trialDelay = state.TrialDelay();
				}

				// Reusing an existing timer avoids attaching a second Tick handler if
				// ConfigureButtons runs again.
				if (this._delayTimer == null)
				{
					_delayTimer = new Timer();
					_delayTimer.Tick += new EventHandler(this.DelayTimerOnTick);
				}

				_delayTimer.Interval = 1000;

				this._delay = (Int32)trialDelay;
				this._delayTimer.Start();

				this._tryButton.Enabled = false;
				// Also disables the accept button, so Enter cannot trigger Try before the
				// countdown ends.
				this.EnableAcceptButton(false);
			}

			if (state.BuyNowUrl() != null)
			{
				button = this.ByName("UI_BuyNow");
				button.Click += new EventHandler(this.BuyNowOnClick);
			}

			if (state.MoreInfoText() != null || state.MoreInfoUrl() != null)
			{
				button = this.ByName("UI_MoreInfo");
				button.Click += new EventHandler(this.MoreInfoOnClick);
			}

			Boolean extend = false;
			Int32 y = 0;

			// Removes status controls from any previous call; y is the top of the next control,
			// advancing by its bottom plus 4 pixels.
			this._statusPanel.Controls.Clear();
			LicenseLimit[] features = this.GetLimit().Children().GetAll();

			if (features != null)
			{
				foreach (ILicenseManager feature in features)
				{
					Int32 requestCount;
					Int32 renewalCount;
					Int32 remainingCount;
					feature.GetSeatInfo(this.MainForm.GetKey(), out requestCount, out renewalCount, out remainingCount);

					String usage = feature.GetStatusText(this.MainForm.GetKey());

					if (usage != null)
					{
						TextLabel label = new TextLabel();

						label.Width = this._statusPanel.Width;
						label.Top = y;

						// The count includes features without status text: fewer than 4 get
						// 40-pixel multiline labels, otherwise 30-pixel single-line ones.
						if (features.Length < 4)
						{
							label.Height = 40;
							label.SetMultiline(true);
						}
						else
						{
							label.Height = 30;
							label.SetMultiline(false);
						}

						label.TextAlign = ContentAlignment.BottomLeft;
						label.Text = usage;
						label.BackColor = Color.Transparent;

						this._statusPanel.Controls.Add(label);
						y = label.Bottom + 4;
						label.BringToFront();
					}

					// A bar is drawn only for features reporting a non-negative remaining count
					// and a positive renewal count.
					if (remainingCount >= 0 && renewalCount > 0)
					{
						ProgressBar bar = new ProgressBar();

						bar.Width = this._statusPanel.Width;
						bar.Top = y;

						if (features.Length < 4)
						{
							bar.Height = 24;
						}
						else
						{
							bar.Height = 16;
						}

						bar.Minimum = 0;
						// Example: request 5, renewal 30, remaining 28 gives Maximum 25 and Value
						// max(2, 5) = 5; with request 0 and remaining 10, Value is 20 of 30.
						bar.Maximum = renewalCount - requestCount;
						bar.Value = (Int32)Math.Max(renewalCount - remainingCount, requestCount);
						bar.Step = 1;
						bar.Style = ProgressBarStyle.Continuous;

						this._statusPanel.Controls.Add(bar);
						y = bar.Bottom + 4;
						bar.BringToFront();
					}

					// The extension button appears if any feature is registered and extensions are
					// not blocked.
					extend = extend | feature.IsRegistered();
				}
			}

			this._extend.Visible = extend && !(state.IsExtensionBlocked());
			this._tryButton.Focus();
		}

		/// <summary>Opens the dialog for entering an extension code.</summary>
		protected virtual void OpenExtensionDialog()
		{
			// With no activatable limits, both the button and F6 do nothing.
			LicenseLimit[] activateable = this.GetLimit().License().Limits().GetActivatable(true);

			if (activateable == null || activateable.Length == 0)
			{
				return;
			}

			// The first argument is true when the trial can no longer be used.
			this.ShowPanel(new ExtensionDialogRequest(!((LicenseState)this.GetLimit()).CanTry(this.MainForm.GetKey()), activateable), new LicenseResultHandler(this.ExtensionOnResult));
		}

		private void ExtensionOnResult(LicenseResult result)
		{
			LicenseResult value = result;

			if (value != LicenseResult.Success)
			{
				return;
			}

			// Only a successful extension re-evaluates whether Try may be enabled.
			this._tryButton.Enabled = ((LicenseState)this.GetLimit()).CanTry(this.MainForm.GetKey());
		}

		/// <summary>Shows the message with the purchase information.</summary>
		protected virtual void ShowPurchaseMessage()
		{
			LicenseState state = this.GetLimit() as LicenseState;

			if (state.MoreInfoText() == null && state.MoreInfoUrl() == null)
			{
				return;
			}

			// With only a URL, the built address becomes the message text with no link; otherwise
			// the text is shown with a link built from the URL.
			if (state.MoreInfoText() == null)
			{
				this.ShowPanel(new PurchaseMessage(LicenseHelper.BuildUri(state.MoreInfoUrl(), this.MainForm.GetKey()).ToString(), null), null);
			}
			else
			{
				this.ShowPanel(new PurchaseMessage(state.MoreInfoText(), LicenseHelper.BuildUri(state.MoreInfoUrl(), this.MainForm.GetKey())), null);
			}
		}

		/// <summary>Continues with the trial when it is allowed.</summary>
		protected virtual void ActivateLicense()
		{
			if (((LicenseState)this.GetLimit()).CanTry(this.MainForm.GetKey()))
			{
				this.Complete(LicenseResult.Success);
			}
		}

		/// <summary>Runs the registration service.</summary>
		protected virtual void RegisterLicense()
		{
			RegistrationService registerer = this.GetLimit().License().Limits().Find(typeof(RegistrationService), true) as RegistrationService;

			if (registerer == null)
			{
				return;
			}

			// Results other than Success or Exit leave the panel open.
			this.IsRegistering = true;
			LicenseResult result = registerer.Register(this.MainForm.GetKey());

			switch (result)
			{
			case LicenseResult.Success:
				this.Complete(LicenseResult.Success);
				break;
			case LicenseResult.Exit:
				this.Complete(LicenseResult.Exit);
				break;
			default:
				break;
			}
		}

		private void BuyNowOnClick(Object sender, EventArgs e)
		{
			this.OpenBuyNow();
		}

		private void MoreInfoOnClick(Object sender, EventArgs e)
		{
			this.ShowPurchaseMessage();
		}

		private void TryOnClick(Object sender, EventArgs e)
		{
			this.ActivateLicense();
		}

		private void DelayTimerOnTick(Object sender, EventArgs e)
		{
			// Example: starting at 3, ticks show "(2)" and "(1)", then at 0 the timer stops and
			// the plain caption returns.
			this._delay--;
			this.MainForm.GetKey().GetProperties()["TrialDelay"] = this._delay;

			if (this._delay > 0)
			{
				this._tryButton.Text = String.Format("{0} ({1})", ResourceText.GetString("UI_Try"), this._delay);
				return;
			}

			this._delayTimer.Stop();
			// Re-checks the state instead of enabling Try unconditionally.
			this._tryButton.Enabled = ((LicenseState)this.GetLimit()).CanTry(this.MainForm.GetKey());

			this._tryButton.Text = ResourceText.GetString("UI_Try");
			this.EnableAcceptButton(true);
		}

		private void CancelOnClick(Object sender, EventArgs e)
		{
			this.Complete(LicenseResult.Cancel);
		}

		private void ExtendOnClick(Object sender, EventArgs e)
		{
			this.OpenExtensionDialog();
		}

		private void RegisterOnClick(Object sender, EventArgs e)
		{
			this.RegisterLicense();
		}

		#region Accessibility

		protected internal override void DimWarningText()
		{
			base.DimWarningText();

			// Sets alpha to 128 on the current color, so repeated calls keep half transparency
			// rather than fading further.
			this._warningLabel.ForeColor = Color.FromArgb(128, this._warningLabel.ForeColor);
		}

		protected internal override void HandleKeyDown(Object sender, KeyEventArgs e)
		{
			// F6 opens the extension dialog even when the extension button is hidden, then the key
			// still passes to the base handler.
			if (e.KeyCode == Keys.F6)
			{
				e.Handled = true;
				this.ExtendOnClick(this._extend, EventArgs.Empty);
			}

			base.HandleKeyDown(sender, e);
		}

		#endregion
	}
}
