/*
 * Shows a read-only page about activation. The constructor sets the side image and shows or hides
 * the requirement block. OnContextLoaded fills the summary with the product name, loads the
 * requirement icon and text when that block is shown, and stacks three or four bullets under the
 * summary through AddBullet. BindView adds the OK button, which ends the panel with an Ok result,
 * plus a license-agreement link when the settings hold a URL.
 */
using System;
using System.Windows.Forms;

namespace Zenvatra.MatrixLibrary.Licensing
{
  /// <summary>
  /// Information page about activation. It shows a summary and a bulleted list, plus an optional
  /// block describing the activation requirement.
  /// </summary>
  internal class ActivationInfoPanel : LicensePanelBase
  {
    /// <summary>
    /// Read in OnContextLoaded to decide whether the requirement icon and summary are loaded.
    /// </summary>
    private bool _showRequirementNotice;
    private TextLabel _summaryNotice;
    private TextLabel _requiredSummary;
    private TextLabel _requiredTitle;
    private IconPictureBox _requiredIcon;
    private TextLabel _activateTitle;
    /// <summary>
    /// Running vertical offset, in pixels, below the summary notice for the next bullet; it starts
    /// at 0 and only AddBullet changes it.
    /// </summary>
    private int _bulletOffset;

    /// <summary>
    /// When showRequirementNotice is false, the icon, title and summary of the requirement block
    /// stay hidden and are never filled.
    /// </summary>
    public ActivationInfoPanel(LicenseLimit2 limit, bool showRequirementNotice)
      : base((LicenseLimit) limit)
    {
      this.InitializeComponent();
      this.SetSideImage(ImageResources.SecondImage());
      this._requiredIcon.Visible = showRequirementNotice;
      this._requiredSummary.Visible = showRequirementNotice;
      this._showRequirementNotice = showRequirementNotice;
      this._requiredTitle.Visible = showRequirementNotice;
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this._activateTitle = new TextLabel();
      this._summaryNotice = new TextLabel();
      this._requiredSummary = new TextLabel();
      this._requiredTitle = new TextLabel();
      this._requiredIcon = new IconPictureBox();
      this.ContentPanel.SuspendLayout();
      this.SuspendLayout();
      this.SidePanel.Location = new System.Drawing.Point(0, 0);
      this.SidePanel.Size = new System.Drawing.Size(170, 421);
      this.ContentPanel.Controls.Add(this._requiredIcon);
      this.ContentPanel.Controls.Add(this._requiredSummary);
      this.ContentPanel.Controls.Add(this._summaryNotice);
      this.ContentPanel.Controls.Add(this._requiredTitle);
      this.ContentPanel.Controls.Add(this._activateTitle);
      this.ContentPanel.Location = new System.Drawing.Point(170, 0);
      this.ContentPanel.Size = new System.Drawing.Size(514, 421);
      this._activateTitle.AutoSize = true;
      this._activateTitle.BackColor = System.Drawing.Color.Transparent;
      this._activateTitle.Cursor = Cursors.Default;
      this._activateTitle.Location = new System.Drawing.Point(16, 16);
      this._activateTitle.Name = "_activateTitle";
      this._activateTitle.Size = new System.Drawing.Size(123, 15);
      this._activateTitle.TabIndex = 1;
      this._activateTitle.Text = "#UI_AboutActivationTitle";
      this._activateTitle.SetThemeKey((string) null);
      this._activateTitle.SetWordWrap(false);
      this._summaryNotice.BackColor = System.Drawing.Color.Transparent;
      this._summaryNotice.Cursor = Cursors.Default;
      this._summaryNotice.Location = new System.Drawing.Point(16, 44);
      this._summaryNotice.Name = "_summaryNotice";
      this._summaryNotice.Size = new System.Drawing.Size(482, 116);
      this._summaryNotice.TabIndex = 2;
      this._summaryNotice.SetThemeKey((string) null);
      this._summaryNotice.SetWordWrap(true);
      this._requiredSummary.BackColor = System.Drawing.Color.Transparent;
      this._requiredSummary.Cursor = Cursors.Default;
      this._requiredSummary.Location = new System.Drawing.Point(38, 356);
      this._requiredSummary.Name = "_requiredSummary";
      this._requiredSummary.Size = new System.Drawing.Size(463, 52);
      this._requiredSummary.TabIndex = 2;
      this._requiredSummary.SetThemeKey((string) null);
      this._requiredSummary.SetWordWrap(false);
      this._requiredTitle.BackColor = System.Drawing.Color.Transparent;
      this._requiredTitle.Cursor = Cursors.Default;
      this._requiredTitle.Location = new System.Drawing.Point(38, 337);
      this._requiredTitle.Name = "_requiredTitle";
      this._requiredTitle.Size = new System.Drawing.Size(463, 19);
      this._requiredTitle.TabIndex = 1;
      this._requiredTitle.Text = "#UI_AboutActivationRequiredTitle";
      this._requiredTitle.SetThemeKey((string) null);
      this._requiredTitle.SetWordWrap(false);
      this._requiredIcon.BackColor = System.Drawing.Color.Transparent;
      this._requiredIcon.Location = new System.Drawing.Point(16, 338);
      this._requiredIcon.Name = "_requiredIcon";
      this._requiredIcon.SetAutoScale(false);
      this._requiredIcon.Size = new System.Drawing.Size(16, 16);
      this._requiredIcon.TabIndex = 3;
      this._requiredIcon.TabStop = false;
      this.SetIconKeys("DefaultInfoIcon,DefaultIcon");
      this.Name = "ActivationInfoPanel";
      this.ContentPanel.ResumeLayout(false);
      this.ContentPanel.PerformLayout();
      this.ResumeLayout(false);
    }

    /// <summary>
    /// OK is the only button, and the agreement link is skipped when no URL is configured.
    /// </summary>
    protected internal override void BindView()
    {
      Button cb = this.AddButton("UI_OK");
      cb.Click += new System.EventHandler(this.OnOkClick);
      if (((LicenseRecordSet) this).GetHostForm().GetSettings().GetLicenseAgreementUrl() == null)
        return;

      Label ez = this.AddLink("UI_LicenseAgreement", "#", ImageResources.NinthImage());
      ez.Click += new System.EventHandler(this.OnLicenseAgreementClick);
    }

    /// <summary>
    /// Bullets for privacy, hardware and major hardware changes are always added, so a limit that
    /// cannot deactivate gets three bullets and one that can gets four.
    /// </summary>
    protected internal override void OnContextLoaded(LicenseContext context)
    {
      this._summaryNotice.Text = ResourceText.Get("UI_AboutActivationSummary", (object[]) new string[1]
      {
        context.GetProduct().GetName()
      });
      LicenseLimit2 limit = this.GetLimit() as LicenseLimit2;
      // The requirement image and text are loaded only when the block is visible.
      if (this._showRequirementNotice)
      {
        this._requiredIcon.Image = ImageResources.TenthImage();
        this._requiredSummary.Text = LicenseLimit2.GetRequirementSummary(limit, context);
      }
      this.AddBullet(ResourceText.Get("UI_AboutActivationPrivacy"));
      this.AddBullet(ResourceText.Get("UI_AboutActivationHardware"));
      this.AddBullet(ResourceText.Get("UI_AboutActivationHardwareMajor"));
      // The deactivation bullet appears only when the limit allows deactivation.
      if (!limit.CanDeactivate())
        return;
      this.AddBullet(ResourceText.Get("UI_AboutActivationDeactivate"));
    }

    /// <summary>
    /// Bullets stack below the summary notice. Each new bullet starts at the running offset, which
    /// grows by the label height plus 4 pixels. For example, a first bullet 15 pixels high puts the
    /// second one 19 pixels further down.
    /// </summary>
    private void AddBullet(string text)
    {
      TextLabel label = new TextLabel();
      // The zero height is replaced by AutoSize once the text is set.
      label.SetBounds(16, this._summaryNotice.Bottom + this._bulletOffset, this.ContentPanel.Width - 62, 0);
      label.Image = ImageResources.FifthImage();
      label.BackColor = System.Drawing.Color.Transparent;
      label.ForeColor = this.GetThemeColor(System.Drawing.Color.White, "Text");
      label.AutoSize = true;
      label.Text = text;
      label.TextAlign = System.Drawing.ContentAlignment.TopLeft;
      this.ContentPanel.Controls.Add(label);
      // An over-wide bullet is fixed to the content width minus 62 and given twice its single-line
      // height. This allows for at most two lines of text.
      if (label.Width > this.ContentPanel.Width - 62)
      {
        int height = label.Height;
        label.AutoSize = false;
        label.Height = height * 2;
        label.Width = this.ContentPanel.Width - 62;
      }
      this._bulletOffset = this._bulletOffset + (label.Height + 4);
    }

    private void OnOkClick(object sender, EventArgs e)
    {
      this.Finish(LicenseResult.Ok);
    }

    /// <summary>
    /// The requirement title takes the shared bold font from MainForm rather than a size derived
    /// from the panel font.
    /// </summary>
    protected internal override void ApplyFontScale()
    {
      base.ApplyFontScale();
      this._activateTitle.Font = new System.Drawing.Font(this.Font.FontFamily, this.Font.Size + 5f, System.Drawing.FontStyle.Bold);
      this._requiredTitle.Font = MainForm.GetBoldFont();
    }

    /// <summary>
    /// The agreement is shown through the base class, unlike the manual activation panel, which
    /// opens its own PurchaseMessage.
    /// </summary>
    private void OnLicenseAgreementClick(object sender, EventArgs e)
    {
      this.ShowLicenseAgreement();
    }
  }
}
