/*
 * Shows a modal dialog that obtains administrator rights for a licensing step, in one of two ways
 * chosen in the constructor from the Windows version and whether the feedback service provider
 * reports a service path. On the elevation path, OK launches that service path with the "runas"
 * verb, passing this assembly's location, and counts exit code 0 within 30 seconds as success.
 * Otherwise the user types a name and password, which LogonUser checks; the token is duplicated
 * for impersonation and accepted only if it is in the built-in Administrators role, and the
 * impersonation context is stored. PromptForCredentials shows the dialog, returns that context on
 * OK and disposes the form.
 */
namespace Zenvatra.MatrixLibrary.Licensing
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Runtime.InteropServices;
	internal sealed class AdminCredentialsDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Button message that draws the shield glyph; it takes effect only on a system-styled
		/// button, which is why FlatStyle.System is set just before each send.
		/// </summary>
		private const uint BCM_SETSHIELD = 0x160C;
		private const int LOGON32_LOGON_INTERACTIVE = 2;
		private const int LOGON32_PROVIDER_DEFAULT = 0;
		private const int SECURITY_IMPERSONATION = 2;

		/// <summary>
		/// Set only in the constructor; true makes OK launch the elevated helper instead of
		/// checking typed credentials.
		/// </summary>
		private bool _vista;
		private LicenseContext _licenseContext;
        private System.Windows.Forms.Button _ok;
		private System.Windows.Forms.Button _cancel;
		private System.Windows.Forms.PictureBox _icon;
		private TextLabel _noticeLabel;
		private System.Windows.Forms.GroupBox _credentialsGroup;
		private TextLabel _passwordLabel;
		private TextLabel _usernameLabel;
		private System.Windows.Forms.PictureBox _tellMeMoreIcon;
		private TextLabel _adminNotice;
		private ActivationCodeBox _password;
		private ActivationCodeBox _username;
		private HostPanel _controlHost;
		private TextLabel _vistaNotice;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Filled only by a successful credential check; stays null on the elevation path, so
		/// PromptForCredentials returns null there even on OK.
		/// </summary>
		private System.Security.Principal.WindowsImpersonationContext _context;

		public AdminCredentialsDialog(LicenseContext context)
		{
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Font = SystemFonts.MessageBoxFont;
			InitializeComponent();

            this._licenseContext = context;
			_password.SetPasswordChar('\x25CF');
			_tellMeMoreIcon.Image = ImageResources.TenthImage();
			_icon.Image = ImageResources.FourthImage();
			_noticeLabel.Text = ResourceText.Get("UI_AdminRequiredNotice", context.GetFeedbackServiceProvider().GetName());

			ResourceText.ApplyTo(this, true);
			// A version value of 0x60 or more takes the first branch and 0x50 or less the second;
			// values strictly between, such as 0x51, reach the last branch, which keeps credential
			// entry and hides the notice. The notice sits at the same position and size as the
			// credentials group, so when shown it covers the fields.
			if ((int)PlatformInfo.GetCurrent().GetWindowsVersion() >= 0x60)
			{
				if (context.GetFeedbackServiceProvider().GetServicePath() != null)
				{
					this._vista = true;
					_ok.Text = ResourceText.Get("UI_Authorize");
					this._vistaNotice.Text = ResourceText.Get("UI_AdminVistaNotice");
					_ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
					NativeMethods.SendMessage(_ok.Handle, BCM_SETSHIELD, IntPtr.Zero, (IntPtr)1);
				}
				else
				{
					// No helper can be launched, so the dialog only informs and Cancel becomes a
					// Close button.
					this._ok.Visible = false;
					this._cancel.Text = ResourceText.Get("UI_Close");
					this._vistaNotice.Text = ResourceText.Get("UI_AdminVistaNotice11");
				}
			}
			else if ((int)PlatformInfo.GetCurrent().GetWindowsVersion() <= 0x50)
			{
				if (context.GetFeedbackServiceProvider().GetServicePath() != null)
				{
					this._vista = true;
					this._ok.Text = ResourceText.Get("UI_Authorize");
					this._vistaNotice.Text = ResourceText.Get("UI_AdminVistaNotice");
					this._ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
					NativeMethods.SendMessage(_ok.Handle, BCM_SETSHIELD, IntPtr.Zero, (IntPtr)1);
				}
				else
				{
					this._ok.Visible = false;
					this._cancel.Text = ResourceText.Get("UI_Close");
					this._vistaNotice.Text = ResourceText.Get("UI_Admin2000Notice11");
				}
			}
			else
			{
				this._vistaNotice.Visible = false;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this._ok = new System.Windows.Forms.Button();
			this._cancel = new System.Windows.Forms.Button();
			this._controlHost = new HostPanel();
			this._credentialsGroup = new System.Windows.Forms.GroupBox();
			this._passwordLabel = new Zenvatra.MatrixLibrary.Licensing.TextLabel();
			this._usernameLabel = new Zenvatra.MatrixLibrary.Licensing.TextLabel();
			this._tellMeMoreIcon = new System.Windows.Forms.PictureBox();
			this._adminNotice = new Zenvatra.MatrixLibrary.Licensing.TextLabel();
			this._password = new Zenvatra.MatrixLibrary.Licensing.ActivationCodeBox();
			this._username = new Zenvatra.MatrixLibrary.Licensing.ActivationCodeBox();
			this._vistaNotice = new Zenvatra.MatrixLibrary.Licensing.TextLabel();
			this._noticeLabel = new Zenvatra.MatrixLibrary.Licensing.TextLabel();
			this._icon = new System.Windows.Forms.PictureBox();
			this._controlHost.SuspendLayout();
			this._credentialsGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// _ok
			// 
			this._ok.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._ok.Location = new System.Drawing.Point(215, 224);
			this._ok.Name = "_ok";
			this._ok.Size = new System.Drawing.Size(100, 26);
			this._ok.TabIndex = 1;
			this._ok.Text = "#UI_OK";
			this._ok.Click += new System.EventHandler(this.OKClick);
			// 
			// _cancel
			// 
			this._cancel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._cancel.Location = new System.Drawing.Point(321, 224);
			this._cancel.Name = "_cancel";
			this._cancel.Size = new System.Drawing.Size(100, 26);
			this._cancel.TabIndex = 2;
			this._cancel.Text = "#UI_Cancel";
			// 
			// _controlHost
			// 
			this._controlHost.BackColor = System.Drawing.Color.White;
			this._controlHost.Controls.Add(this._vistaNotice);
			this._controlHost.Controls.Add(this._noticeLabel);
			this._controlHost.Controls.Add(this._icon);
			this._controlHost.Controls.Add(this._credentialsGroup);
			this._controlHost.Dock = System.Windows.Forms.DockStyle.Top;
			this._controlHost.Location = new System.Drawing.Point(0, 0);
			this._controlHost.Name = "_controlHost";
			this._controlHost.Size = new System.Drawing.Size(429, 216);
			this._controlHost.TabIndex = 0;
			// 
			// _credentialsGroup
			// 
			this._credentialsGroup.Controls.Add(this._passwordLabel);
			this._credentialsGroup.Controls.Add(this._usernameLabel);
			this._credentialsGroup.Controls.Add(this._tellMeMoreIcon);
			this._credentialsGroup.Controls.Add(this._adminNotice);
			this._credentialsGroup.Controls.Add(this._password);
			this._credentialsGroup.Controls.Add(this._username);
			this._credentialsGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._credentialsGroup.Location = new System.Drawing.Point(73, 75);
			this._credentialsGroup.Name = "_credentialsGroup";
			this._credentialsGroup.Size = new System.Drawing.Size(346, 125);
			this._credentialsGroup.TabIndex = 8;
			this._credentialsGroup.TabStop = false;
			this._credentialsGroup.Text = "#UI_Credentials";
			// 
			// _passwordLabel
			// 
			this._passwordLabel.AutoSize = true;
			this._passwordLabel.Cursor = System.Windows.Forms.Cursors.Default;
			this._passwordLabel.Location = new System.Drawing.Point(12, 68);
			this._passwordLabel.Name = "shadowLabel3";
			this._passwordLabel.Size = new System.Drawing.Size(74, 15);
			this._passwordLabel.TabIndex = 2;
			this._passwordLabel.Text = "#UI_Password";
			this._passwordLabel.SetTheme(null);
			this._passwordLabel.SetUseMnemonic(false);
			// 
			// _usernameLabel
			// 
			this._usernameLabel.AutoSize = true;
			this._usernameLabel.Cursor = System.Windows.Forms.Cursors.Default;
			this._usernameLabel.Location = new System.Drawing.Point(12, 19);
			this._usernameLabel.Name = "shadowLabel2";
			this._usernameLabel.Size = new System.Drawing.Size(76, 15);
			this._usernameLabel.TabIndex = 0;
			this._usernameLabel.Text = "#UI_Username";
			this._usernameLabel.SetTheme(null);
			this._usernameLabel.SetUseMnemonic(false);
			// 
			// _tellMeMoreIcon
			// 
			this._tellMeMoreIcon.Location = new System.Drawing.Point(198, 38);
			this._tellMeMoreIcon.Name = "_tellMeMoreIcon";
			this._tellMeMoreIcon.Size = new System.Drawing.Size(16, 17);
			this._tellMeMoreIcon.TabIndex = 12;
			this._tellMeMoreIcon.TabStop = false;
			// 
			// _adminNotice
			// 
			this._adminNotice.Cursor = System.Windows.Forms.Cursors.Default;
			this._adminNotice.Location = new System.Drawing.Point(220, 35);
			this._adminNotice.Name = "_adminNotice";
			this._adminNotice.Size = new System.Drawing.Size(120, 52);
			this._adminNotice.TabIndex = 4;
			this._adminNotice.Text = "#UI_ProxyHelpNote";
			this._adminNotice.SetTheme(null);
			this._adminNotice.SetUseMnemonic(false);
			// 
			// _password
			// 
			this._password.SetDefaultText(null);
			this._password.Location = new System.Drawing.Point(15, 87);
			this._password.SetMaskText(null);
			this._password.Name = "_password";
			this._password.SetPlaceholderText("");
			this._password.Size = new System.Drawing.Size(161, 20);
			this._password.TabIndex = 3;
			// 
			// _username
			// 
			this._username.SetDefaultText(null);
			this._username.Location = new System.Drawing.Point(15, 38);
			this._username.SetMaskText(null);
			this._username.Name = "_username";
			this._username.SetPlaceholderText("");
			this._username.Size = new System.Drawing.Size(161, 20);
			this._username.TabIndex = 1;
			// 
			// _vistaNotice
			// 
			this._vistaNotice.Cursor = System.Windows.Forms.Cursors.Default;
			this._vistaNotice.Location = new System.Drawing.Point(73, 75);
			this._vistaNotice.Name = "_vistaNotice";
			this._vistaNotice.Size = new System.Drawing.Size(346, 125);
			this._vistaNotice.TabIndex = 9;
			this._vistaNotice.Text = "#UI_AdminVistaNotice";
			this._vistaNotice.SetTheme(null);
			this._vistaNotice.SetUseMnemonic(false);
			// 
			// _noticeLabel
			// 
			this._noticeLabel.Cursor = System.Windows.Forms.Cursors.Default;
			this._noticeLabel.Location = new System.Drawing.Point(70, 12);
			this._noticeLabel.Name = "_noticeLabel";
			this._noticeLabel.Size = new System.Drawing.Size(349, 57);
			this._noticeLabel.TabIndex = 7;
			this._noticeLabel.Text = "#UI_AdminRequiredNotice";
			this._noticeLabel.SetTheme(null);
			this._noticeLabel.SetUseMnemonic(false);
			// 
			// _icon
			// 
			this._icon.BackColor = System.Drawing.Color.Transparent;
			this._icon.Location = new System.Drawing.Point(12, 12);
			this._icon.Name = "_icon";
			this._icon.Size = new System.Drawing.Size(48, 48);
			this._icon.TabIndex = 6;
			this._icon.TabStop = false;
			// 
			// AdminCredentialsDialog
			// 
			this.AcceptButton = this._ok;
			this.CancelButton = this._cancel;
			this.ClientSize = new System.Drawing.Size(429, 258);
			this.Controls.Add(this._ok);
			this.Controls.Add(this._cancel);
			this.Controls.Add(this._controlHost);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdminCredentialsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "#UI_AdminFormTitle";
			this._controlHost.ResumeLayout(false);
			this._credentialsGroup.ResumeLayout(false);
			this._credentialsGroup.PerformLayout();
			this.ResumeLayout(false);
		}

		protected override void OnActivated(System.EventArgs e)
		{
			base.OnActivated(e);
			// Runs on every activation, so focus returns to the user name field whenever the
			// dialog regains focus.
			_username.Select();
		}

		private void OKClick(object sender, System.EventArgs e)
		{
			if (this._vista == true)
			{
                System.Diagnostics.Process proc = null;
				try
				{
					System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
					psi.UseShellExecute = true;
					string me = typeof(LicenseMode).Assembly.Location;

					if (me != null)
					{
						psi.WorkingDirectory = System.IO.Path.GetDirectoryName(me);
						// Quoting keeps a path with spaces as a single argument to the helper.
						psi.Arguments = string.Format(@"""{0}""", me);
					}

					psi.Verb = "runas";
					psi.FileName = this._licenseContext.GetFeedbackServiceProvider().GetServicePath();

                    proc = System.Diagnostics.Process.Start(psi);
                    // Waits at most 30000 ms; a timeout or nonzero exit shows an error and leaves
                    // the dialog open for another try.
                    if (proc.WaitForExit(30000) && proc.ExitCode == 0)
                        this.DialogResult= DialogResult.OK;
                    else
                        MessageBoxHelper.Show(this, "UI_CouldNotAuthorizeLicense", null, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				catch (Win32Exception ex)
				{
                    // The helper could not be started or failed; its output is not redirected, so
                    // the exception's own message is shown.
                    MessageBoxHelper.Show(this, ex.Message);
				}
				finally
				{
                    proc?.Dispose();
				}

				// Keeps the elevation path from falling into the credential check below.
				return;
			}
			else
			{
				if (_username.Text.Length == 0 || _password.Text.Length == 0)
				{
					MessageBoxHelper.Show(this, "UI_PleaseEnterValidCredentials", null, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			}

			IntPtr userToken = IntPtr.Zero;
			IntPtr dupeTokenHandle = IntPtr.Zero;

			try
			{
				string user, domain;
				LicenseHelper.BreakUserName(_username.Text, out user, out domain);
				// Without an explicit domain and not in the user@domain form, the name is resolved
				// against the current session's USERDOMAIN.
				if (domain == null && user.IndexOf('@') < 0)
					domain = Environment.GetEnvironmentVariable("USERDOMAIN");
				if (NativeMethods.LogonUser(user, domain, _password.Text, 
					LOGON32_LOGON_INTERACTIVE,
					LOGON32_PROVIDER_DEFAULT, ref userToken))
				{

					if (NativeMethods.DuplicateToken(userToken, SECURITY_IMPERSONATION, ref dupeTokenHandle))
					{
						System.Security.Principal.WindowsIdentity wi = new System.Security.Principal.WindowsIdentity(dupeTokenHandle);
						System.Security.Principal.WindowsPrincipal wp = new System.Security.Principal.WindowsPrincipal(wi);
						if (wp.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
							this._context = wi.Impersonate();
						else
						{
							MessageBoxHelper.Show(this, ResourceText.Get("UI_UserIsNotAdmin", _username.Text), null, MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}
					}
				}
				else
				{
					// Read straight after LogonUser so no later call replaces the error code.
					int ex = Marshal.GetLastWin32Error();
					System.ComponentModel.Win32Exception winex = new Win32Exception(ex);
				
					MessageBoxHelper.Show(this,
						string.Format("{0}\r\n\r\nError {1}\r\n{2}", 
						ResourceText.Get("UI_InvalidCredentials"), 
						ex, 
						winex.ToString()),
						null, 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error,
						MessageBoxDefaultButton.Button1, 
						ProtectionOptions.None);
					return;
				}

			}
			finally
			{
				// Runs on every exit, including the early returns, so neither token handle stays
				// open.
				if (userToken != IntPtr.Zero) NativeMethods.CloseHandle(userToken);
				if (dupeTokenHandle != IntPtr.Zero) NativeMethods.CloseHandle(dupeTokenHandle);
			}
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		public static System.Security.Principal.WindowsImpersonationContext PromptForCredentials(LicenseContext context)
		{
			AdminCredentialsDialog form = new AdminCredentialsDialog(context);
			try
			{
				// Any result other than OK, such as Cancel or Close, leads to the null return
				// below.
				if (context.PopupWindowsFormIfNecessary(form) == System.Windows.Forms.DialogResult.OK)
					return form._context;
			}
			finally
			{
                // Disposed even if showing the dialog throws; the returned context is held by the
                // caller and outlives the form.
                if (form != null)  ((System.IDisposable)form).Dispose();
			}
			return null;
		}
	}
}
