/*
 * Holds settings for one web request; only the headers and the timeout get default values.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Net;

namespace Zenvatra.MatrixLibrary.Licensing
{
	internal sealed class LicenseClient
	{
		public bool IsEnabled;
		public IWebProxy Proxy;
		public NameValueCollection Headers;
		public int Timeout;
		public string Url;
		public LicenseClient()
		{
			// Header names match regardless of case, so "Accept" and "accept" share one entry.
			Headers = new NameValueCollection(new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
			Timeout = 120000;
		}
	}
}
