/*
 * Orders Assembly objects for sorting by simple name, then version, then whether a key pair is
 * present, and then code base.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Zenvatra.MatrixLibrary.Licensing
{
  // Compares assemblies by name, version, key pair and code base.

  internal sealed class AssemblyVersionComparer : IComparer
  {
    public AssemblyVersionComparer()
      : base()
    {
    }

    public int Compare(object x, object y)
    {
      // Null sorts before any assembly, and the same instance compares equal without its names
      // being read.
      if (x == null)
      {
        if (y != null)
          return -1;
        else
          return 0;
      }
      if (y == null)
        return 1;

      if (ReferenceEquals(x, y))
        return 0;

      Assembly left = x as Assembly;
      Assembly right = y as Assembly;

      AssemblyName xName = left.GetName();
      AssemblyName yName = right.GetName();

      int rc = xName.Name.CompareTo(yName.Name);
      if (rc != 0)
        return rc;

      rc = xName.Version.CompareTo(yName.Version);
      if (rc != 0)
        return rc;

      // A name without a key pair sorts before one that has it. When both have one or both lack
      // it, the code base decides, and a null code base sorts first.
      if (xName.KeyPair == null && yName.KeyPair != null)
        return -1;
      else if (xName.KeyPair != null && yName.KeyPair == null)
        return 1;

      string xCodeBase = xName.CodeBase;
      string yCodeBase = yName.CodeBase;

      if (xCodeBase == null)
      {
        if (yCodeBase != null)
          return -1;
        else
          return 0;
      }

      if (yCodeBase == null)
        return 1;

      return xCodeBase.CompareTo(yCodeBase);
    }
  }
}
