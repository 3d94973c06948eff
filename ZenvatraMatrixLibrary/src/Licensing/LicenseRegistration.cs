/*
 * Holds licensing state for one registration as mutable properties, plus an immutable record of a
 * license copy attempt. LicenseRegistration stores key, customer, machine, token and flag values
 * with plain accessors. Only IsTrialActive consults LicenseHelper when read, and ResetState
 * consults it once to seed the trial flag. LicenseCopyResult is filled once through its
 * constructor and exposes read-only properties.
 */
using System;

namespace Zenvatra.MatrixLibrary.Licensing
{
	internal sealed class LicenseRegistration
	{
		private string licenseKey;

		private string productCode;

		private string customerName;

		private string customerEmail;

		private bool isEnabled;

		private string machineId;

		private bool isTrialActive;

		private string activationToken;

		private string refreshToken;

		private bool canRenew;

		private bool autoRenew;

		private bool isRegistered;

		private bool hasUpdates;

		public string LicenseKey {
			get {
				return this.licenseKey;
			}
			set {
				this.licenseKey = value;
			}
		}

		public string ProductCode {
			get {
				return this.productCode;
			}
			set {
				this.productCode = value;
			}
		}

		public string CustomerName {
			get {
				return this.customerName;
			}
			set {
				this.customerName = value;
			}
		}

		public string CustomerEmail {
			get {
				return this.customerEmail;
			}
			set {
				this.customerEmail = value;
			}
		}

		public bool IsEnabled {
			get {
				return this.isEnabled;
			}
			set {
				this.isEnabled = value;
			}
		}

		public string MachineId {
			get {
				return this.machineId;
			}
			set {
				this.machineId = value;
			}
		}

		public bool IsTrialActive {
			get {
				// The stored flag is reported only when LicenseHelper.IsTrialAllowed returns true;
				// otherwise the getter yields false, even after the setter stored true.
				if (!LicenseHelper.IsTrialAllowed()) {
					return false;
				}
				return this.isTrialActive;
			}
			set {
				this.isTrialActive = value;
			}
		}

		public string ActivationToken {
			get {
				return this.activationToken;
			}
			set {
				this.activationToken = value;
			}
		}

		public string RefreshToken {
			get {
				return this.refreshToken;
			}
			set {
				this.refreshToken = value;
			}
		}

		public bool CanRenew {
			get {
				return this.canRenew;
			}
			set {
				this.canRenew = value;
			}
		}

		public bool AutoRenew {
			get {
				return this.autoRenew;
			}
			set {
				this.autoRenew = value;
			}
		}

		public bool IsRegistered {
			get {
				return this.isRegistered;
			}
			set {
				this.isRegistered = value;
			}
		}

		public bool HasUpdates {
			get {
				return this.hasUpdates;
			}
			set {
				this.hasUpdates = value;
			}
		}

		/// <summary>
		/// Nulls the key, customer, product and token fields and sets the enabled, renewal and
		/// registered flags to true; machineId and hasUpdates keep their current values.
		/// </summary>
		public void ResetState() {
			this.licenseKey = null;
			this.customerEmail = null;
			this.customerName = null;
			this.productCode = null;
			this.isEnabled = true;
			// Evaluated once at reset: if LicenseHelper.IsLicensed returns false, the stored trial
			// flag becomes true, though IsTrialActive can still read false because of the
			// IsTrialAllowed check.
			this.isTrialActive = !LicenseHelper.IsLicensed();
			this.autoRenew = true;
			this.canRenew = true;
			this.isRegistered = true;
			this.activationToken = null;
			this.refreshToken = null;
		}
	}

	[Serializable]
        internal sealed class LicenseCopyResult
	{
		private bool success;

		private Exception exception;

		private LicenseMode copyLicense;

		private bool shouldRetry;

		public bool Success {
			get {
				return this.success;
			}
		}

		public Exception Exception {
			get {
				return this.exception;
			}
		}

		public LicenseMode CopyLicense {
			get {
				return this.copyLicense;
			}
		}

		public bool ShouldRetry {
			get {
				return this.shouldRetry;
			}
		}

		/// <summary>
		/// Values are fixed here because no property has a setter; the retry argument becomes
		/// ShouldRetry.
		/// </summary>
		public LicenseCopyResult(bool success, Exception exception, LicenseMode copyLicense, bool retry) {
			this.success = success;
			this.exception = exception;
			this.copyLicense = copyLicense;
			this.shouldRetry = retry;
		}
        }
}
