/*
 * Parses a comma-separated assembly display name into a simple name, version, culture and public
 * key token, and rebuilds an AssemblyName or a display string from those parts. The constructor
 * fills the four fields and the properties read or overwrite them. ToAssemblyName and Format both
 * read the fields, so later property changes appear in either output.
 */
using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace Zenvatra.MatrixLibrary.Licensing
{
  // Describes an assembly.

  internal sealed class AssemblyIdentity
  {
    string assemblyName;
    Version version;
    string culture;
    string publicKeyToken;

    // Creates a new assembly description by parsing the specified name.

    public AssemblyIdentity(string name)
    {
      Guard.ThrowIfNull(name, "name");

      string[] items = name.Split(new char[] { ',' });

      foreach (string item in items)
      {
        int i = item.IndexOf('=');

        if (i == -1)
          assemblyName = item.Trim();

        else
        {
          string token = item.Substring(0, i).ToLower(CultureInfo.InvariantCulture).Trim();

          switch (token)
          {
            case "version": 
              // new Version throws if the text is not a valid version string.
              version = new Version(item.Substring(i + 1).Trim());
              break;

            case "culture":
              culture = item.Substring(i + 1).Trim();
              break;

            case "publickeytoken":
              publicKeyToken = item.Substring(i + 1).Trim();
              break;

            default:
              throw new NotSupportedException();
          }
        }
      }
    }

    // Gets or sets the name of the assembly.

    public string Name
    {
      get
      {
        return assemblyName;
      }
      set
      {
        assemblyName = value;
      }
    }

    // Gets or sets the version of the assembly.

    public Version Version
    {
      get
      {
        return version;
      }
      set
      {
        version = value;
      }
    }

    // Gets or sets the culture of the assembly.

    public string Culture
    {
      get
      {
        return culture;
      }
      set
      {
        culture = value;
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
        publicKeyToken = value;
      }
    }

    // Creates an AssemblyName from this identity.

    public AssemblyName ToAssemblyName()
    {
      AssemblyName asmName = new AssemblyName();
      asmName.Name = Name;
      asmName.Version = Version;

      // A null culture and "neutral" both leave CultureInfo unassigned.
      if (Culture != null && Culture != "neutral")
        asmName.CultureInfo = new CultureInfo(Culture);

      if (PublicKeyToken != null)
      {
        // The token is read as hex, two digits per byte, into an 8-byte buffer. For example,
        // "0a1b..." puts 0x0A (10) in byte 0 and 0x1B (27) in byte 1.
        byte[] asmKey = new byte[8];
        for (int i = 0; i < PublicKeyToken.Length; i += 2)
        {
          byte value = (byte)Convert.ToInt32(PublicKeyToken.Substring(i, 2), 16);
          asmKey[i >> 1] = value;
        }
        asmName.SetPublicKeyToken(asmKey);
      }
      return asmName;
    }

    // Converts the identity to a string.

    public string Format()
    {
      StringBuilder sb = new StringBuilder();

      if (assemblyName != null)
      {
        sb.Append(assemblyName);

        // Version, culture and token are written only when all three are set; otherwise only the
        // name is returned, and a null name gives an empty string.
        if (version != null && culture != null && publicKeyToken != null)
        {
          sb.Append(", ");
          if (version != null)
          {
            sb.Append("Version=");
            sb.Append(version.ToString());
          }
          sb.Append(", ");
          if (culture != null)
          {
            sb.Append("Culture=");
            sb.Append(culture);
          }
          sb.Append(", ");
          if (publicKeyToken != null)
          {
            sb.Append("PublicKeyToken=");
            sb.Append(publicKeyToken);
          }
        }
      }
      return sb.ToString();
    }
  }
}
