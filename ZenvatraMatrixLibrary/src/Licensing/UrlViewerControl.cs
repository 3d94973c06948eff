/*
 * Windows Forms control that shows its Text in either a docked HtmlView or a docked TextLabel,
 * chosen by LicenseHelper.A in the Text setter. Each child is created on first use, and the chosen
 * one is brought to front, while showsBrowser records which child Text reads back. WndProc flags
 * message 0x317 so the next OnPaint forwards it to the browser with the paint device context. In
 * design mode no children are made, and OnPaint draws a placeholder or the text itself.
 */
using System;	// System.EventArgs
using System.Drawing;
using System.Windows.Forms;

namespace Zenvatra.MatrixLibrary.Licensing
{
	internal class UrlViewerControl: Control
	{
		private HtmlView htmlView;
		private Label label;
		private bool showsBrowser;
		private bool printRequested;

		public UrlViewerControl()
		{
			// Allows a transparent BackColor, which EnsureLabel copies onto the label.
			this.SetStyle( ControlStyles.SupportsTransparentBackColor, true );
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );

			// Any exception from disposing the browser is swallowed, so the label below is still
			// disposed.
			if ( this.htmlView != null )
			{
				try 
				{
					this.htmlView.Dispose();
					this.htmlView = null;
				}
				catch ( Exception )
				{
				}
			}
			if ( this.label != null )
			{
				this.label.Dispose();
				this.label = null;
			}
		}	

		public override string Text
		{
			get
			{
				if ( this.DesignMode )
				{
					return base.Text;
				}
				// Returns null until a non-design set of Text has created a child.
				if ( this.showsBrowser && this.htmlView != null )
				{
					return this.htmlView.A();
				}
				else if ( this.label != null )
				{
					return this.label.Text;
				}
				return null;
			}
			set
			{
				if ( this.DesignMode )
				{
					base.Text = value;
					this.Invalidate();
					return;
				}
				// Locking the control serializes setters, so two calls cannot both create a
				// browser or leave showsBrowser out of step with the front child.
				lock ( this )
				{
					if ( LicenseHelper.A( value ) )
					{
						// The browser is built once and reused; later switches only change which
						// child is in front.
						if ( this.showsBrowser == false && this.htmlView == null )
						{
							this.htmlView = new HtmlView();
							this.htmlView.Dock = DockStyle.Fill;
							this.Controls.Add( this.htmlView );
						}
						this.showsBrowser = true;
						this.htmlView.BringToFront();
						this.htmlView.a( ( LicenseHelper.A( value, LicenseContext.A() ) ).ToString() );
					}
					else
					{
						this.EnsureLabel();
						this.showsBrowser = false;
						this.label.BringToFront();
						this.label.Text = value;
					}
				}
			}
		}

		private void EnsureLabel()
		{
			if ( this.label == null )
			{
				this.label = new TextLabel();
				this.label.BackColor = this.BackColor;
				this.label.ForeColor = this.ForeColor;
				this.label.Font = this.Font;
				this.label.Dock = DockStyle.Fill;
				this.Controls.Add( this.label );
			}
		}

		protected override void WndProc( ref Message m )
		{
		    // Only records the request; the device-context work waits for the next OnPaint.
		    if ( m.Msg == 0x317 )
		    {
		        this.printRequested = true;
		    }
		    base.WndProc( ref m );
		}

		protected override void OnPaint( PaintEventArgs e )
		{
		    base.OnPaint( e );
		    if ( this.printRequested )
		    {
		        if ( this.showsBrowser )
		        {
		            IntPtr dc = e.Graphics.GetHdc();
		            // Sends 791, the same number as 0x317, to the browser window with this paint's
		            // device context, which is released right after.
		            NativeMethods.A( this.htmlView.Handle, 791u, dc, ( IntPtr ) 22 );
		            e.Graphics.ReleaseHdc( dc );
		        }
		        // Cleared even when the label is showing, so one request is handled by at most one
		        // paint.
		        this.printRequested = false;
		    }
		    if ( !this.DesignMode )
		    {
		        return;
		    }
			// At design time a value accepted by LicenseHelper.A shows a fixed placeholder at the
			// origin; otherwise the text is drawn wrapped within the control's bounds.
			if ( LicenseHelper.A( base.Text ) )
			{
				using ( SolidBrush brush = new SolidBrush( this.ForeColor ) )
				{
					e.Graphics.DrawString( "*Will display URL in browser.*", this.Font, brush, 0f, 0f, StringFormat.GenericDefault );
				}
			}
			else
			{
				using ( SolidBrush brush = new SolidBrush( this.ForeColor ) )
				{
					e.Graphics.DrawString( base.Text, this.Font, brush, new RectangleF( 0, 0, this.Width, this.Height ), StringFormat.GenericDefault );
				}
			}
		}

		protected override void OnForeColorChanged( EventArgs e )
		{
			if ( this.label != null )
			{
				// EnsureLabel copies colours and font only at creation, so later changes must be
				// pushed to the existing label here.
				this.label.ForeColor = this.ForeColor;
			}
			base.OnForeColorChanged( e );
		}
   
		protected override void OnFontChanged( EventArgs e )
		{
			if ( this.label != null )
			{
				this.label.Font = this.Font;
			}
			base.OnFontChanged( e );
		}
	}
}
