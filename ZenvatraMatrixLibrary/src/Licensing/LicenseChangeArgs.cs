/*
 * Event data that carries a license record set together with a context and a limit taken from it.
 * Each value can also be replaced afterwards through its property.
 */
using System;

namespace Zenvatra.MatrixLibrary.Licensing
{
	internal class LicenseChangeArgs : EventArgs
	{
		private LicenseContext content;

		private LicenseLimit layout;

		private LicenseRecordSet panel;

		public LicenseChangeArgs(LicenseRecordSet panel)
		{
			this.panel = panel;
			// A null record set leaves Content and Layout null; otherwise both are derived from
			// panel.f().
			if (panel != null)
			{
				content = panel.f().A();
				layout = panel.f();
			}
		}

		public LicenseChangeArgs()
		{
		}

		public LicenseContext Content
		{
			get
			{
				return content;
			}
			set
			{
				content = value;
			}
		}

		public LicenseLimit Layout
		{
			get
			{
				return layout;
			}
			set
			{
				layout = value;
			}
		}

		public LicenseRecordSet Panel
		{
			get
			{
				return panel;
			}
			set
			{
				panel = value;
			}
		}
	}
}
