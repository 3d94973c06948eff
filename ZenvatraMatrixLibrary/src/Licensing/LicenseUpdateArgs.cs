/*
 * Event data pairing a LicenseValidation command with its LicenseAction result; both can be set
 * through properties or passed together to the two-argument constructor.
 */
using System;

namespace Zenvatra.MatrixLibrary.Licensing
{
	internal class LicenseUpdateArgs : EventArgs
	{
		private LicenseValidation command;
		private LicenseAction result;

		public LicenseUpdateArgs()
		{
		}

		public LicenseUpdateArgs(LicenseValidation command, LicenseAction result)
		{
			this.command = command;
			this.result = result;
		}

		public LicenseValidation Command
		{
			get
			{
				return this.command;
			}
			set
			{
				this.command = value;
			}
		}

		public LicenseAction Result
		{
			get
			{
				return this.result;
			}
			set
			{
				this.result = value;
			}
		}
	}
}
