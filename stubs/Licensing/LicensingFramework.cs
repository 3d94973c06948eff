// Stand-in for the licensing framework that NMLicense asks for a licence. The framework is a
// licensing service and is not rebuilt: this stand-in always refuses. No file, key, setting or
// date makes it accept.
using System;
using System.Collections.Generic;

namespace Zenvatra.MatrixLibrary.Licensing
{
    /// <summary>The folders a licence is looked for in, in the order they were added.</summary>
    internal sealed class LicenseLocationList
    {
        private readonly List<string> folders = new List<string>();

        internal void a(string folder)
        {
            folders.Add(folder);
        }

        internal IEnumerable<string> Folders
        {
            get { return folders; }
        }
    }

    /// <summary>Hands out licences; this stand-in refuses every request.</summary>
    internal static class ContextProvider
    {
        internal static LicenseData A(object context, Type type, LicenseLocationList locations)
        {
            throw new LicenseException("No valid licence for " + type.FullName + " was found in: "
                + string.Join("; ", locations.Folders));
        }
    }

    /// <summary>A refused or invalid licence.</summary>
    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }

    /// <summary>A granted licence. The stand-in grants none, so none is ever made.</summary>
    internal sealed class LicenseData : IDisposable
    {
        private readonly LicenseFile file;
        private readonly string type, organization, userName;
        private readonly bool trial;

        internal LicenseFile b() { return file; }
        internal string F() { return type; }
        internal string d() { return organization; }
        internal string D() { return userName; }
        internal bool G() { return trial; }

        public void Dispose()
        {
        }
    }

    /// <summary>Where a granted licence was read from.</summary>
    internal sealed class LicenseFile
    {
        private readonly string path;

        internal string C() { return path; }
    }
}
