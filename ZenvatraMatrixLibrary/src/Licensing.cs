/*
 * Validates the assembly's license lazily and caches it in static fields that the static
 * properties read. The first access to the license or MaxSize constructs an instance, which
 * initializes once, may show a trial dialog, validates, and records whether the license is a
 * trial.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Xheo.Licensing;

[assembly: AssemblyVersion("2.5.5000.811")]

namespace Zenvatra.MatrixLibrary
{
	/// <summary>
	/// Provides a method to validate the license.
	/// </summary>
	[LicenseProvider(typeof(ExtendedLicenseProvider))]
	public sealed class Licensing
	{
		// Fields
		static int _init;
		static ExtendedLicense _xL = null;
		static ExtendedLicense ExtendedLicense
		{
			get
			{
				// Construction fills _xL as a side effect.
				if (_xL == null) new Licensing();
				return _xL;
			}
		}
		private static bool _IsTrial = false;

		public Licensing() : base()
		{
			if (_init != 1573)
			{
				ManagedWrapper.MInitialize();
				_init = 1573;
			}
			// Skipped for web requests or when the shared trial license file exists.
			if (LicenseManager.IsValid(typeof(Licensing)) == false
				&& !ExtendedLicense.IsWebRequest
				&& !File.Exists(ExtendedLicense.SharedFolder + Path.DirectorySeparatorChar.ToString() + "BNML-TRIAL.LIC"))
			{
				new GetTrialForm().ShowDialog();
			}
			_xL = (ExtendedLicense) LicenseManager.Validate(typeof(Licensing), this);
			_IsTrial = (String.Compare(_xL.Type, "TRIAL") == 0);
		}

		public static int MaxSize
		{
			get
			{
				if (_xL == null) new Licensing();
				return int.MaxValue;
				
			}
		}

		public static bool IsTrial
		{
			// Stays false until some instance has been constructed.
			get { return _IsTrial; }
		}

		public static string User
		{
			get { return ExtendedLicense.User; }
		}

		public static string Organization
		{
			get { return ExtendedLicense.Organization; }
		}

		public static string LicenseType
		{
			get { return ExtendedLicense.Type; }
		}
	}
}
