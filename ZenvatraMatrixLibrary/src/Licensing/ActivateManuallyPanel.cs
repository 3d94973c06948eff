/*
 * Lets the user activate a license by hand. BindView fills in the serial number, the machine code,
 * the profile list and the activation code template from the LicenseLimit2, then adds the Cancel,
 * Activate and Go Back buttons. The two side buttons send the serial number, machine code and
 * selected profile text either to the clipboard or into an email to the product's support address.
 * Activate checks the typed code together with the selected profile. It either ends the panel with
 * an Activated result, or shows an error and leaves the panel open.
 */
using System;
using System.Windows.Forms;

namespace Zenvatra.MatrixLibrary.Licensing
{
  /// <summary>
  /// Manual activation page: shows the serial number and machine code, offers the machine profiles,
  /// and checks the activation code the user types.
  /// </summary>
  internal class ActivateManuallyPanel : LicensePanelBase
  {
    private TextLabel _activateTitle;
    private ActivationPanel _activationPanel;
    private TextLabel _serialNumber;
    private ActivationCodeBox _activationCode;
    private TextLabel _serialNumberLabel;
    private TextLabel _activationCodeLabel;
    private TextLabel _activateManuallyNotice;
    private TextLabel _machineCodeLabel;
    private TextLabel _machineCode;
    private ActionButton _copyToClipboard;
    private ActionButton _copyToEmail;
    /// <summary>
    /// After BindView this list holds LicenseProfile objects, or one placeholder string when the
    /// limit has none; the copy handlers use the selected item's ToString text.
    /// </summary>
    private ComboBox _machineProfile;
    private TextLabel _warning;
    private TextLabel _machineProfileLabel;

    /// <summary>
    /// The limit is handed to the base class; the other methods get it back through GetLimit and
    /// cast it to LicenseLimit2.
    /// </summary>
    public ActivateManuallyPanel(LicenseLimit2 limit)
      : base((LicenseLimit) limit)
    {
      this.InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The serial number, machine code, notice text, profile items, template and
    /// prefix set here are only initial values, and BindView overwrites each of them from the
    /// limit.
    /// </summary>
    private void InitializeComponent()
    {
      this._activateTitle = new TextLabel();
      this._activationPanel = new ActivationPanel();
      this._machineProfile = new ComboBox();
      this._activationCode = new ActivationCodeBox();
      this._machineCodeLabel = new TextLabel();
      this._machineCode = new TextLabel();
      this._machineProfileLabel = new TextLabel();
      this._activationCodeLabel = new TextLabel();
      this._serialNumberLabel = new TextLabel();
      this._serialNumber = new TextLabel();
      this._activateManuallyNotice = new TextLabel();
      this._copyToClipboard = new ActionButton();
      this._copyToEmail = new ActionButton();
      this._warning = new TextLabel();
      this.SidePanel.SuspendLayout();
      this.ContentPanel.SuspendLayout();
      this._activationPanel.SuspendLayout();
      this.SuspendLayout();
      this.SidePanel.Controls.Add(this._copyToEmail);
      this.SidePanel.Controls.Add(this._copyToClipboard);
      this.SidePanel.Location = new System.Drawing.Point(0, 0);
      this.SidePanel.Size = new System.Drawing.Size(170, 421);
      this.SidePanel.TabIndex = 0;
      this.SidePanel.Controls.SetChildIndex(this._copyToClipboard, 0);
      this.SidePanel.Controls.SetChildIndex(this._copyToEmail, 0);
      this.ContentPanel.Controls.Add(this._warning);
      this.ContentPanel.Controls.Add(this._activateManuallyNotice);
      this.ContentPanel.Controls.Add(this._activationPanel);
      this.ContentPanel.Controls.Add(this._activateTitle);
      this.ContentPanel.Location = new System.Drawing.Point(170, 0);
      this.ContentPanel.Size = new System.Drawing.Size(514, 421);
      this._activateTitle.AutoSize = true;
      this._activateTitle.BackColor = System.Drawing.Color.Transparent;
      this._activateTitle.Cursor = Cursors.Default;
      this._activateTitle.Location = new System.Drawing.Point(16, 16);
      this._activateTitle.Name = "_activateTitle";
      this._activateTitle.Size = new System.Drawing.Size(130, 15);
      this._activateTitle.TabIndex = 0;
      this._activateTitle.Text = "#UI_ActivateManuallyTitle";
      this._activateTitle.SetThemeKey((string) null);
      this._activateTitle.SetWordWrap(false);
      this._activationPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this._activationPanel.Controls.Add(this._machineProfile);
      this._activationPanel.Controls.Add(this._activationCode);
      this._activationPanel.Controls.Add(this._machineCodeLabel);
      this._activationPanel.Controls.Add(this._machineCode);
      this._activationPanel.Controls.Add(this._machineProfileLabel);
      this._activationPanel.Controls.Add(this._activationCodeLabel);
      this._activationPanel.Controls.Add(this._serialNumberLabel);
      this._activationPanel.Controls.Add(this._serialNumber);
      this._activationPanel.Location = new System.Drawing.Point(13, 125);
      this._activationPanel.Name = "_activationPanel";
      this._activationPanel.SetGlassStyle(true);
      this._activationPanel.Size = new System.Drawing.Size(491, 198);
      this._activationPanel.TabIndex = 0;
      this._machineProfile.DropDownStyle = ComboBoxStyle.DropDownList;
      this._machineProfile.Items.AddRange(new object[3]
      {
        (object) "1 (Laptop)",
        (object) "2 (Desktop)",
        (object) "3"
      });
      this._machineProfile.Location = new System.Drawing.Point(325, 120);
      this._machineProfile.Name = "_machineProfile";
      this._machineProfile.Size = new System.Drawing.Size(146, 21);
      this._machineProfile.TabIndex = 6;
      this._activationCode.BackColor = System.Drawing.Color.White;
      this._activationCode.SetPrefix((string) null);
      this._activationCode.Font = new System.Drawing.Font("Lucida Console", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte) 0);
      this._activationCode.Location = new System.Drawing.Point(18, 144);
      this._activationCode.SetTemplate("XSL2-CCCCC-CCCCC-CCCCC-CCCCC-CCCCC-CCCCC");
      this._activationCode.SetTemplateColor(System.Drawing.Color.FromArgb(200, 200, 200));
      this._activationCode.Name = "_activationCode";
      ((ShadowTextBoxBase) this._activationCode).SetShadowText("");
      this._activationCode.Size = new System.Drawing.Size(453, 23);
      this._activationCode.TabIndex = 1;
      this._machineCodeLabel.BackColor = System.Drawing.Color.Transparent;
      this._machineCodeLabel.Cursor = Cursors.Default;
      this._machineCodeLabel.Location = new System.Drawing.Point(19, 66);
      this._machineCodeLabel.Name = "_machineCodeLabel";
      this._machineCodeLabel.Size = new System.Drawing.Size(300, 20);
      this._machineCodeLabel.TabIndex = 5;
      this._machineCodeLabel.Text = "#UI_MachineCode";
      this._machineCodeLabel.SetThemeKey((string) null);
      this._machineCodeLabel.SetWordWrap(false);
      this._machineCode.BackColor = System.Drawing.Color.Transparent;
      this._machineCode.Cursor = Cursors.Default;
      this._machineCode.Font = new System.Drawing.Font("Lucida Console", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte) 0);
      this._machineCode.Location = new System.Drawing.Point(32, 85);
      this._machineCode.Name = "_machineCode";
      this._machineCode.Size = new System.Drawing.Size(438, 19);
      this._machineCode.TabIndex = 4;
      this._machineCode.Text = "XXXXX-XXXXX-XXXXX-";
      this._machineCode.SetThemeKeys(new string[2]{ "GlassPanelHighlightText", "GlassPanelText" });
      this._machineCode.SetThemeKey((string) null);
      this._machineCode.SetWordWrap(false);
      this._machineProfileLabel.BackColor = System.Drawing.Color.Transparent;
      this._machineProfileLabel.Cursor = Cursors.Default;
      this._machineProfileLabel.Location = new System.Drawing.Point(180, 123);
      this._machineProfileLabel.Name = "shadowLabel2";
      this._machineProfileLabel.Size = new System.Drawing.Size(139, 20);
      this._machineProfileLabel.TabIndex = 0;
      this._machineProfileLabel.Text = "#UI_MachineProfile";
      this._machineProfileLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
      this._machineProfileLabel.SetThemeKey((string) null);
      this._machineProfileLabel.SetWordWrap(false);
      this._activationCodeLabel.BackColor = System.Drawing.Color.Transparent;
      this._activationCodeLabel.Cursor = Cursors.Default;
      this._activationCodeLabel.Location = new System.Drawing.Point(19, 123);
      this._activationCodeLabel.Name = "shadowLabel1";
      this._activationCodeLabel.Size = new System.Drawing.Size(191, 20);
      this._activationCodeLabel.TabIndex = 0;
      this._activationCodeLabel.Text = "#UI_ActivationCode";
      this._activationCodeLabel.SetThemeKey((string) null);
      this._activationCodeLabel.SetWordWrap(false);
      this._serialNumberLabel.BackColor = System.Drawing.Color.Transparent;
      this._serialNumberLabel.Cursor = Cursors.Default;
      this._serialNumberLabel.Location = new System.Drawing.Point(19, 21);
      this._serialNumberLabel.Name = "_serialNumberLabel";
      this._serialNumberLabel.Size = new System.Drawing.Size(300, 20);
      this._serialNumberLabel.TabIndex = 1;
      this._serialNumberLabel.Text = "#UI_SerialNumber";
      this._serialNumberLabel.SetThemeKey((string) null);
      this._serialNumberLabel.SetWordWrap(false);
      this._serialNumber.BackColor = System.Drawing.Color.Transparent;
      this._serialNumber.Cursor = Cursors.Default;
      this._serialNumber.Font = new System.Drawing.Font("Lucida Console", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte) 0);
      this._serialNumber.Location = new System.Drawing.Point(32, 40);
      this._serialNumber.Name = "_serialNumber";
      this._serialNumber.Size = new System.Drawing.Size(438, 19);
      this._serialNumber.TabIndex = 0;
      this._serialNumber.Text = "XXXXX-XXXXX-XXXXX-";
      this._serialNumber.SetThemeKeys(new string[2]{ "GlassPanelHighlightText", "GlassPanelText" });
      this._serialNumber.SetThemeKey((string) null);
      this._serialNumber.SetWordWrap(false);
      this._activateManuallyNotice.BackColor = System.Drawing.Color.Transparent;
      this._activateManuallyNotice.Cursor = Cursors.Default;
      this._activateManuallyNotice.Location = new System.Drawing.Point(16, 44);
      this._activateManuallyNotice.Name = "_activateManuallyNotice";
      this._activateManuallyNotice.Size = new System.Drawing.Size(482, 77);
      this._activateManuallyNotice.TabIndex = 13;
      this._activateManuallyNotice.Text = "UI_ActivateManuallyNotice";
      this._activateManuallyNotice.SetThemeKey((string) null);
      this._activateManuallyNotice.SetWordWrap(true);
      this._copyToClipboard.Location = new System.Drawing.Point(20, 163);
      this._copyToClipboard.Name = "_copyToClipboard";
      this._copyToClipboard.Size = new System.Drawing.Size(130, 25);
      this._copyToClipboard.TabIndex = 3;
      this._copyToClipboard.Text = "#UI_CopyToClipboard";
      this._copyToClipboard.Click += new System.EventHandler(this.OnCopyToClipboardClick);
      this._copyToEmail.Location = new System.Drawing.Point(20, 194);
      this._copyToEmail.Name = "_copyToEmail";
      this._copyToEmail.Size = new System.Drawing.Size(130, 25);
      this._copyToEmail.TabIndex = 3;
      this._copyToEmail.Text = "#UI_CopyToEmail";
      this._copyToEmail.Click += new System.EventHandler(this.OnCopyToEmailClick);
      this._warning.BackColor = System.Drawing.Color.Transparent;
      this._warning.Cursor = Cursors.Default;
      this._warning.Location = new System.Drawing.Point(16, 354);
      this._warning.Name = "_warning";
      this._warning.Size = new System.Drawing.Size(482, 48);
      this._warning.TabIndex = 14;
      this._warning.Text = "#UI_ActivationMachineWarning";
      this._warning.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
      this._warning.SetThemeKey((string) null);
      this._warning.SetWordWrap(false);
      this.SetShowSidePanel(true);
      this.Name = "ActivateManuallyPanel";
      this.SidePanel.ResumeLayout(false);
      this.ContentPanel.ResumeLayout(false);
      this.ContentPanel.PerformLayout();
      this._activationPanel.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Base handling runs first; the branding value is then turned into an image by LicenseHelper
    /// and shown as the header.
    /// </summary>
    protected internal override void OnContextLoaded(LicenseContext context)
    {
      base.OnContextLoaded(context);
      LicenseLimit2 limit = this.GetLimit() as LicenseLimit2;
      // With no branding, the header image keeps its default.
      if (limit.GetBranding() == null)
        return;
      this.SetHeaderImage(LicenseHelper.LoadImage(limit.GetBranding()));
    }

    protected internal override void BindView()
    {
      LicenseLimit2 limit = (LicenseLimit2) this.GetLimit();
      // Uses the formatted serial number when there is one, otherwise the raw serial number.
      this._serialNumber.Text = ((LicenseLimit) limit).GetLicense().GetFormattedSerialNumber() == null ? ((LicenseLimit) limit).GetLicense().GetSerialNumber() : ((LicenseLimit) limit).GetLicense().GetFormattedSerialNumber();
      // Text over 43 characters drops to 10 pt so it fits the 438-pixel label. The same rule
      // applies to the machine code and the activation code.
      if (this._serialNumber.Text.Length > 43)
        this._serialNumber.Font = new System.Drawing.Font(this._serialNumber.Font.FontFamily, 10f);
      // Only the machine code of the lock at index 0 is shown, and this is the value the copy
      // handlers send.
      this._machineCode.Text = limit.GetHardwareLocks().GetLock(0).GetMachineCode().GetText();
      if (this._machineCode.Text.Length > 43)
        this._machineCode.Font = new System.Drawing.Font(this._machineCode.Font.FontFamily, 10f);
      // The notice text takes the product name as its only format argument.
      this._activateManuallyNotice.Text = ResourceText.Get("UI_ActivateManuallyNotice", (object[]) new string[1]{ ((LicenseRecordSet) this).GetHostForm().GetContext().GetProduct().GetName() });
      // Buttons are added in this order: Cancel, Activate, Go Back. Enter triggers Activate and
      // Escape triggers Go Back.
      Button cancelButton = this.AddButton("UI_Cancel", 30);
      cancelButton.Click += new System.EventHandler(this.OnCancelClick);
      Button activateButton = this.AddButton("UI_Activate");
      activateButton.Click += new System.EventHandler(this.OnActivateClick);
      ((LicenseRecordSet) this).GetHostForm().AcceptButton = activateButton;
      Button goBackButton = this.AddButton("UI_GoBack");
      goBackButton.Click += new System.EventHandler(this.OnGoBackClick);
      ((LicenseRecordSet) this).GetHostForm().CancelButton = goBackButton;
      // The designer items are only placeholders and are replaced by the limit's profiles.
      this._machineProfile.Items.Clear();
      // Each profile object is added as it is, so the list shows its ToString text and Activate
      // gets the object back from SelectedItem.
      foreach (LicenseProfile writable in limit.GetProfiles())
        this._machineProfile.Items.Add(writable);
      // An empty profile list gets a single placeholder string. This keeps SelectedIndex 0 valid
      // and SelectedItem non-null for the copy handlers.
      if (this._machineProfile.Items.Count == 0)
        this._machineProfile.Items.Add(ResourceText.Get("M_ProfileNone"));
      this._machineProfile.SelectedIndex = 0;
      // With only one entry there is nothing to choose, so the list is disabled.
      this._machineProfile.Enabled = this._machineProfile.Items.Count != 1;
      // Template and prefix must be set before the display length is measured for the font check.
      this._activationCode.SetTemplate(limit.GetActivationCodeTemplate());
      this._activationCode.SetPrefix(((LicenseLimit) limit).GetLicense().GetActivation().GetCodePrefix());
      if (((ShadowTextBoxBase) this._activationCode).GetDisplayLength() > 43)
        this._activationCode.Font = new System.Drawing.Font(this._activationCode.Font.FontFamily, 10f);
      // Select and Focus put the caret in the code box so the user can type or paste the code at
      // once.
      this._activationCode.Select();
      this._activationCode.Focus();
      // The agreement link is added only when the settings hold a URL; its click opens that URL in
      // a PurchaseMessage panel.
      if (((LicenseRecordSet) this).GetHostForm().GetSettings().GetLicenseAgreementUrl() != null)
      {
        Label label = this.AddLink("UI_LicenseAgreement", "#", ImageResources.NinthImage());
        label.Click += new System.EventHandler(this.OnLicenseAgreementClick);
      }
    }

    /// <summary>
    /// Validation gets the host form's context, the raw text of the code box and the selected
    /// profile. On success Finish ends the panel with Activated. On failure a warning box is shown
    /// and the panel stays open so the code can be corrected. Being virtual, this method can be
    /// replaced by a derived panel.
    /// </summary>
    protected virtual void Activate()
    {
      LicenseLimit2 limit = this.GetLimit() as LicenseLimit2;
      // If the placeholder string is selected, the cast yields null and validation receives no
      // profile.
      LicenseProfile selectedItem = this._machineProfile.SelectedItem as LicenseProfile;
      if (!limit.ValidateActivation(((LicenseRecordSet) this).GetHostForm().GetContext(), this._activationCode.Text, selectedItem))
      {
        this.ShowMessage("E_ActivationCodeInvalid", "UI_ValidationNoticeTitle", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
      }
      else
      {
        this.Finish(LicenseResult.Activated);
      }
    }

    /// <summary>
    /// Each of the three buttons ends the panel through Finish with its own LicenseResult: Cancel,
    /// GoBack or, after a passing check, Activated.
    /// </summary>
    private void OnCancelClick(object sender, EventArgs e)
    {
      this.Finish(LicenseResult.Cancel);
    }

    private void OnGoBackClick(object sender, EventArgs e)
    {
      this.Finish(LicenseResult.GoBack);
    }

    private void OnActivateClick(object sender, EventArgs e)
    {
      this.Activate();
    }

    private void OnLicenseAgreementClick(object sender, EventArgs e)
    {
      // The agreement URL is localized with MainForm's culture name and shown in a PurchaseMessage
      // panel with no image and no result handler.
      this.ShowPanel((LicenseRecordSet) new PurchaseMessage(LicenseHelper.BuildLocalizedUrl(((LicenseRecordSet) this).GetHostForm().GetSettings().GetLicenseAgreementUrl(), MainForm.GetCultureName()).ToString(), (System.Drawing.Image) null), (LicenseResultHandler) null);
    }

    private void OnCopyToClipboardClick(object sender, EventArgs e)
    {
      // The values are passed in this order: serial, machine code, profile. That order must match
      // LicenseLimit2.ActivationDetailKeys.
      ClipboardService.SetData(DataFormats.Text, (object) TemplateFormatter.Format("M_CopyActivation", LicenseLimit2.ActivationDetailKeys, new string[3]
      {
        this._serialNumber.Text,
        this._machineCode.Text,
        this._machineProfile.SelectedItem.ToString()
      }));
      this.ShowMessage("UI_DetailsCopied", "UI_DetailsCopiedTitle", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
    }

    /// <summary>
    /// The email goes to the product's support address with the M_ActivationRequest text as its
    /// subject. Its body comes from the limit's own email template, not from the resource text the
    /// clipboard copy uses.
    /// </summary>
    private void OnCopyToEmailClick(object sender, EventArgs e)
    {
      // Only a failed compose shows an error. The template fields are SerialNumber, MachineCode
      // and ReferenceId, filled in that order, with the profile text as ReferenceId.
      if (MailComposer.TryCompose(((LicenseRecordSet) this).GetHostForm().GetContext().GetProduct().GetSupportEmail(), (System.Drawing.Image) null, ResourceText.Get("M_ActivationRequest"), TemplateFormatter.Format((this.GetLimit() as LicenseLimit2).GetEmailTemplate(), new string[3]{ "SerialNumber", "MachineCode", "ReferenceId" }, this._serialNumber.Text, this._machineCode.Text, this._machineProfile.SelectedItem.ToString()), (string[]) null, (string[]) null))
        return;
      this.ShowMessage("E_CouldNotCreateEmail", (string) null, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
    }

    /// <summary>
    /// Focus returns to the code box each time the panel becomes safe to change.
    /// </summary>
    protected internal override void OnSafeToChange(bool safeToChange)
    {
      base.OnSafeToChange(safeToChange);
      this._activationCode.Focus();
      this._activationCode.Select();
    }

    /// <summary>
    /// Base scaling runs first, so the title size is taken from the panel font as it stands after
    /// that step.
    /// </summary>
    protected internal override void ApplyFontScale()
    {
      base.ApplyFontScale();
      // The title is 5 points larger than the panel font and bold.
      this._activateTitle.Font = new System.Drawing.Font(this.Font.FontFamily, this.Font.Size + 5f, System.Drawing.FontStyle.Bold);
    }
  }
}
