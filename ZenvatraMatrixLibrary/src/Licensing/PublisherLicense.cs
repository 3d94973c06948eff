/*
 * A license limit that passes only when some assembly on the current call stack carries a
 * configured public key token. Each of the four settings calls bcf() before any change and b with
 * the property name only when the value actually differs. IsPublisherValid walks a stack trace
 * taken from the context and stores its yes/no result in a table on that context. Validate,
 * ValidateOnce and GetValidationState use that result before deferring to the base class, while
 * WriteXml and ReadXml carry the settings as attributes.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Reflection;

namespace Zenvatra.MatrixLibrary.Licensing
{
	[Serializable]
	internal class PublisherLicense : LicenseLimit
	{
		private string publisherName;
		private string publicKeyToken;
		private bool forceStrongNameVerification = true;
		private bool checkOnce = true;

		public override string GetDescription()
		{
			return ResourceText.A("M_PublisherLimitDescription");
		}

		public override string GetTypeName()
		{
			return "Publisher";
		}

		public string PublisherName
		{
			get
			{
				return publisherName;
			}
			set
			{
				bcf();
				if (publisherName != value)
				{
					publisherName = value;
					this.b("PublisherName");
				}
			}
		}

		public string PublicKeyToken
		{
			get
			{
				return publicKeyToken;
			}
			set
			{
				bcf();
				if (publicKeyToken != value)
				{
					publicKeyToken = value;
					this.b("PublicKeyToken");
				}
			}
		}

		public bool ForceStrongNameVerification
		{
			get
			{
				return forceStrongNameVerification;
			}
			set
			{
				bcf();
				if (forceStrongNameVerification != value)
				{
					forceStrongNameVerification = value;
					this.b("ForceStrongNameVerification");
				}
			}
		}

		public bool CheckOnce
		{
			get
			{
				return checkOnce;
			}
			set
			{
				bcf();
				if (checkOnce != value)
				{
					checkOnce = value;
					this.b("CheckOnce");
				}
			}
		}

		protected bool IsPublisherValid(LicenseContext context)
		{
			System.Type type;
			string assemblyName;
			int tokenStart;
			int tokenEnd;
			string token;
			Assembly assembly;
			MethodBase method;
			// Appending the token to the base b() value keeps results for different tokens under
			// separate keys.
			string cacheKey = String.Concat(((LicenseLimit)this).b(), publicKeyToken);
			object cached = context.A()[cacheKey];
			if (cached != null)
			{
				// Entries are the boxed ints 1 or 0 stored below.
				return (int)cached == 1;
			}
			System.Diagnostics.StackTrace stackTrace = context.A();
			// Holds the full names already examined, so an assembly seen in many frames is parsed
			// only once.
			System.Collections.ArrayList checkedAssemblies = new System.Collections.ArrayList(stackTrace.FrameCount);
			for (int i = 0; i < stackTrace.FrameCount; i++)
			{
				System.Diagnostics.StackFrame frame = stackTrace.GetFrame(i);
				method = frame.GetMethod();
				if (!(method == null))
				{
					type = method.DeclaringType;
					// Frames from this library's assembly and from the core library holding object
					// are passed over.
					if (!(type == null) && !(type.Assembly == null) && !(type.Assembly == typeof(LicenseMode).Assembly) && !(type.Assembly == typeof(object).Assembly) && !checkedAssemblies.Contains(type.Assembly.FullName))
					{
						checkedAssemblies.Add(type.Assembly.FullName);
						assembly = method.DeclaringType.Assembly;
						assemblyName = assembly.FullName;
						token = null;
						tokenStart = assemblyName.IndexOf("PublicKeyToken=");
						tokenEnd = 0;
						if (tokenStart > -1)
						{
							tokenStart += 15;
							tokenEnd = assemblyName.IndexOf(',', tokenStart);
							if (tokenEnd > -1)
							{
								token = assemblyName.Substring(tokenStart, tokenEnd - tokenStart);
							}
							else
							{
								token = assemblyName.Substring(tokenStart);
							}
							// The comparison is case-sensitive. The Guard.IsStrongNameValid call
							// is skipped when forcing is off or Location is null.
							if (String.Compare(publicKeyToken, token, false, System.Globalization.CultureInfo.InvariantCulture) == 0 && (!forceStrongNameVerification || assembly.Location == null || Guard.IsStrongNameValid(assembly.Location)))
							{
								context.A()[cacheKey] = 1;
								return true;
							}
						}
					}
				}
			}
			// A miss is cached too, so later calls on the same context reuse it without walking
			// the stack again.
			context.A()[cacheKey] = 0;
			return false;
		}

		public override KeyFormat Validate(LicenseContext context)
		{
			if (!IsPublisherValid(context))
			{
				return context.A("E_InvalidPublisher", this, new object[]
				{
					publisherName
				});
			}
			return base.Validate(context);
		}

		public override KeyFormat ValidateOnce(LicenseContext context)
		{
			// With CheckOnce true, the default, this path skips the publisher check and goes
			// straight to the base.
			if (!checkOnce && !IsPublisherValid(context))
			{
				return context.A("E_InvalidPublisher", this, new object[]
				{
					publisherName
				});
			}
			return base.ValidateOnce(context);
		}

		public override UpdatePolicy GetValidationState(LicenseContext context)
		{
			if (!IsPublisherValid(context))
			{
				return UpdatePolicy.a;
			}
			return base.GetValidationState(context);
		}

		protected override bool WriteXml(XmlWriter writer, ActivationPhase signing)
		{
			// Without a token nothing is written and false is returned.
			if (publicKeyToken == null)
			{
				return false;
			}
			writer.WriteAttributeString("token", publicKeyToken);
			if (publisherName != null)
			{
				writer.WriteAttributeString("publisher", publisherName);
			}
			// Only non-default values are written, so a missing attribute means true.
			if (!checkOnce)
			{
				writer.WriteAttributeString("checkOnce", "false");
			}
			if (!forceStrongNameVerification)
			{
				writer.WriteAttributeString("forceVerification", "false");
			}
			return true;
		}

		protected override bool ReadXml(XmlReader reader)
		{
			publicKeyToken = reader.GetAttribute("token");
			// Here publicKeyToken is already null, while the other fields keep their earlier
			// values.
			if (publicKeyToken == null)
			{
				return false;
			}
			publisherName = reader.GetAttribute("publisher");
			// Any value but exactly "false", a missing attribute included, gives true, which
			// matches how WriteXml leaves out defaults.
			forceStrongNameVerification = reader.GetAttribute("forceVerification") != "false";
			checkOnce = reader.GetAttribute("checkOnce") != "false";
			return c(reader);
		}
	}
}
