/*
 * Serves byte resources from the current license as in-memory streams, chosen by URI host:
 * "license" reads from the license itself, "licensefile" reads from its license file. The
 * connection reports itself as always online and answers every ping.
 */
namespace Zenvatra.MatrixLibrary.Licensing
{
	using System;
	using System.IO;

	internal sealed class LicenseResourceHandler
		: ILicenseConnection
	{
		public LicenseResourceHandler()
		{
		}

		public string ServerAddress
		{
			get { return "licres"; }
		}

		public bool IsOnline
		{
			get { return true; }
		}

		public bool Ping(Uri uri)
		{
			Guard.ThrowIfNull(uri, "uri");
			return true;
		}

		public Stream ResolveStream(Uri uri, LicenseContext context)
		{
			Guard.ThrowIfNull(uri, "uri");
			if (context == null)
			{
				context = LicenseContext.GetCurrent();
			}
			if (context == null || context.GetLicenseMode() == null)
			{
				return null;
			}

			LicenseMode provider = context.GetLicenseMode();
			int startIndex = 0;
			// Leading slashes or backslashes are skipped so resource names are relative, e.g. a
			// LocalPath of "/img/a.png" gives "img/a.png".
			while (uri.LocalPath.Length > startIndex)
			{
				if (uri.LocalPath[startIndex] == '/' ||
					uri.LocalPath[startIndex] == '\\')
				{
					startIndex++;
					continue;
				}
				break;
			}
			string localPath = uri.LocalPath.Substring(startIndex);
			byte[] res;
			// Host names compare case-insensitively; any other host, or a missing resource, yields
			// null.
			if (string.Compare(uri.Host, "license", true) == 0)
			{
				res = provider.GetLicense().GetResource(localPath);
			}
			else if (provider.GetLicense() != null &&
				string.Compare(uri.Host, "licensefile", true) == 0)
			{
				res = provider.GetLicense().GetLicenseFile().GetResource(localPath);
			}
			else
			{
				return null;
			}

			if (res != null)
			{
				return new MemoryStream(res);
			}
			return null;
		}

		public Stream OpenStream(Uri uri)
		{
			return ResolveStream(uri, context: null);
		}
	}
}
