/*
 * Static helpers for assembly names and types: they cut the Version part out of a display name,
 * find a type from a plain or assembly-qualified name through several fallbacks, and read an
 * assembly's file version. ResolveType is ResolveTypeInNamespace without a default namespace.
 * GetFileVersion turns to GetImageFileVersion when no AssemblyFileVersionAttribute is present.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Diagnostics;
using System.Globalization;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Configuration.Assemblies;
using System.ComponentModel.Design.Serialization;
using System.Security;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Windows.Forms.PropertyGridInternal;
using System.Resources;
using System.Security.Permissions;

namespace Zenvatra.MatrixLibrary.Licensing
{
  // Provides static methods to help dealing with the .NET reflection classes.

  internal sealed class AssemblyNameHelper
  {
    // Avoid instantiation

    private AssemblyNameHelper() : base()
    {
    }

    // Returns the full name of an assembly without the version information.

    public static string GetNameWithoutVersion(Assembly asm)
    {
      return StripVersion(asm.FullName);
    }

    // Strips an assembly name of its version information.

    public static string StripVersion(string assemblyName)
    {
      int index = assemblyName.IndexOf("Version=");
      if (index == -1)
        return assemblyName;

      index = assemblyName.LastIndexOf(',', index);
      if (index == -1)
        return null;

      int index2 = assemblyName.IndexOf(',', index + 1);
      if (index2 == -1)
        return assemblyName.Substring(0, index);
      else
        return assemblyName.Substring(0, index) + assemblyName.Substring(index2);
    }

    public static Type ResolveTypeInNamespace(string typeName, bool throwOnError, string defaultNamespace)
    {
      Type type = null;

      try
      {
        // The first attempt is a case-insensitive Type.GetType that does not throw on a missing
        // type, and any exception it raises is swallowed so the fallbacks below still run.
        type = Type.GetType(typeName, false, true);
      }
      catch (Exception)
      {
      }

      if (type == null)
      {
        // A trailing dot is added so the namespace can be prefixed directly, for example "Foo.Bar"
        // plus "Grid" gives "Foo.Bar.Grid".
        if ((defaultNamespace != null) && (defaultNamespace[defaultNamespace.Length - 1] != '.'))
          defaultNamespace += '.';

        // The text before the first comma is the class name and the trimmed rest is the assembly
        // name. Load failures are swallowed so that each fallback is tried in turn.
        int index = typeName.IndexOf(',');
        if (index > -1)
        {
          string className = typeName.Substring(0, index);
          string assemblyName = typeName.Substring(index + 1).Trim();

          Assembly assembly = null;

          try
          {
            assembly = Assembly.Load(assemblyName);
          }
          catch
          {
          }

          if (assembly == null)
          {
            try
            {
              assembly = Assembly.Load(assemblyName);
            }
            catch
            {
            }
          }

          if (assembly == null)
          {
            try
            {
              assemblyName = Regex.Replace(assemblyName, @",\s*Version\s?=\s?[0-9\.]*\s*", ",");
              assembly = Assembly.Load(assemblyName);
            }
            catch
            {
            }
          }

          // Only a bare simple name, with no further comma, is matched against the assemblies
          // already loaded in the AppDomain, ignoring case, and the first match wins.
          if ((assembly == null) && (assemblyName.IndexOf(',') < 0))
          {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
              Assembly tmp = assemblies[i];

              if (String.Compare(tmp.GetName().Name, assemblyName, true) == 0)
              {
                assembly = tmp;
                break;
              }
            }
          }

          if (assembly != null)
          {
            type = assembly.GetType(className, throwOnError, true);

            if ((type == null) && (defaultNamespace != null))
              type = assembly.GetType(defaultNamespace + className, throwOnError, true);
          }
        }
        else
        {
          // Without an assembly part, every loaded assembly is searched in turn, first by the
          // plain name and then with the default namespace prefixed. The first hit ends the loop.
          foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
          {
            type = assembly.GetType(typeName, false, true);
            if (type != null)
              break;
            else if (defaultNamespace != null)
              type = assembly.GetType(defaultNamespace + typeName, false, true);
            if (type != null)
              break;
          }
        }
      }

      // When every lookup has failed and throwOnError is set, this repeats the first lookup with
      // throwing enabled, so the caller receives Type.GetType's exception.
      if ((type == null) && throwOnError)
        type = Type.GetType(typeName, true, true);

      return type;
    }

    public static Type ResolveType(string typeName, bool throwOnError)
    {
      return ResolveTypeInNamespace(typeName, throwOnError, null);
    }

    // Returns the file version of an assembly.

    public static AssemblyVersionInfo GetFileVersion(Assembly assembly)
    {
      Guard.ThrowIfNull(assembly, "assembly");

      AssemblyFileVersionAttribute version = Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute), true) as AssemblyFileVersionAttribute;
      if (version != null)
        return new AssemblyVersionInfo(version.Version);

      try
      {
        return GetImageFileVersion(assembly);
      }
      catch
      {
        return new AssemblyVersionInfo(new Version());
      }
    }

    // Reads the file version from the assembly's image on disk, or falls back to the assembly version.

    private static AssemblyVersionInfo GetImageFileVersion(Assembly assembly)
    {
      // Only assemblies that are not AssemblyBuilder instances and whose CodeBase starts with
      // "file", in any case, are read from disk. All others, and a null FileVersionInfo, fall back
      // to the assembly version.
      if (!(assembly is AssemblyBuilder) && String.Compare("file", 0, assembly.CodeBase, 0, 4, true, CultureInfo.InvariantCulture) == 0)
      {
        FileVersionInfo info = FileVersionInfo.GetVersionInfo(new Uri(assembly.CodeBase).LocalPath);
        if (info != null)
          return new AssemblyVersionInfo(info.FileVersion);
      }

      return new AssemblyVersionInfo(assembly.GetName().Version.ToString());
    }
  }
}
