/*
 * Represents a version number parsed from free text or taken from a System.Version, keeping major,
 * minor, build and revision numbers, an optional trailing label and the text it came from. Parse
 * fills the fields, and a build name is looked up from a fixed table of build numbers. ToString
 * renders the fields through a small format language, and CompareTo orders versions field by
 * field. Parse failures surface as LicenseException.
 */
using System;
using System.Text;

namespace Zenvatra.MatrixLibrary.Licensing {
  sealed internal class ComponentVersion : IFormattable, IComparable {

    /// <summary>
    /// Every numeric part uses -1 to mean absent, so a missing part sorts below any present one in
    /// CompareTo.
    /// </summary>
    int major = -1;

    int minor = -1;

    int build = -1;

    int revision = -1;

    string buildName = null;

    string suffix = null;

    /// <summary>
    /// Holds the exact text last given to Parse, which the 'V' format and ToSystemVersion read
    /// back.
    /// </summary>
    string value = null;

    public ComponentVersion(string value) {
      this.Parse(value);
    }

    public ComponentVersion(System.Version version) {
      major = version.Major;
      minor = version.Minor;
      build = version.Build;
      revision = version.Revision;
      // System.Version reports unset build and revision as -1, which matches this class's absent
      // marker.
      buildName = GetVersion(build);
    }

    public int Major {
      get { return major; }
      set { major = value; }
    }

    public int Minor {
      get { return minor; }
      set { minor = value; }
    }

    public int Build {
      get { return build; }
      set { build = value; }
    }

    public int Revision {
      get { return revision; }
      set { revision = value; }
    }

    public string BuildName {
      get { return buildName; }
    }

    public string Label {
      get { return suffix; }
      set { suffix = value; }
    }

    public string OriginalText {
      get { return value; }
      // Setting the text reparses it, replacing every field.
      set { Parse(value); }
    }

    /// <summary>
    /// Resets all fields before reading, so a second call leaves nothing from the first.
    /// </summary>
    public void Parse(string value) {
      major = -1;
      minor = -1;
      build = -1;
      revision = -1;
      buildName = null;
      suffix = null;
      this.value = value;
      if (value != null && value.Length > 0) {
        // Splitting on dots and whitespace makes "2.0 50727 R 42 beta" and "2.0.50727.r42.beta"
        // give the same parts: major 2, minor 0, build 50727, revision 42, label "beta".
        string[] parts = value.Split('.', ' ', '\t');
        string part;
        try {
          for (int index = 0; index < parts.Length; index++) {
            part = parts[index].Trim();
            if (part.Length == 0)
              continue;
            if (major == -1) {
              major = LicenseHelper.IndexOfInt(part);
            } else if (minor == -1) {
              minor = LicenseHelper.IndexOfInt(part);
            } else {
              // Once major and minor are read, any part starting with r or R sets the revision.
              // This check comes before the build check, so "1.2.r5.300" gives revision 5 and
              // build 300.
              if (part.Length > 0 && (part[0] == 'r' || part[0] == 'R')) {
                if (part.Length == 1) {
                  // A lone "R" takes its number from the next non-empty part, which the loop then
                  // consumes.
                  for (index++; index < parts.Length; index++) {
                    part = parts[index].Trim();
                    if (part.Length == 0)
                      continue;
                    break;
                  }
                  if (part.Length <= 0)
                    continue;
                  revision = LicenseHelper.IndexOfInt(part);
                  continue;
                }
                revision = LicenseHelper.IndexOfInt(part.Substring(1));
                continue;
              }
              if (build == -1) {
                build = LicenseHelper.IndexOfInt(part);
                buildName = GetVersion(build);
                continue;
              }
              if (revision == -1) {
                revision = LicenseHelper.IndexOfInt(part);
                continue;
              }
              // Parts left after build and revision are joined with single spaces into the label.
              if (suffix != null)
                suffix += ' ';
              suffix += part;
            }
          }
        } catch (Exception e) {
          // Any failure while reading parts is rethrown with the original text as its argument.
          throw new LicenseException("E_UnknownVersionValue", e, new object[] { value });
        }
      }
    }

    /// <summary>
    /// Maps a small set of specific build numbers to a two-part name, and returns null for every
    /// other build.
    /// </summary>
    static private string GetVersion(int build) {
      switch (build) {
        case 1000:
        case 3300:
          return "1.0";
        case 1100:
        case 5000:
          return "1.1";
        case 2000:
        case 3600:
        case 50727:
          return "2.0";
        case 4506:
        case 6920:
          return "3.0";
        case 21022:
          return "3.5";
      }
      return null;
    }

    #region [  ToString  ]
    public override string ToString() {
      return ToString(null, null);
    }

    public string ToFormattedString(string format) {
      return ToString(format, null);
    }

    /// <summary>
    /// Each format character is a token: M, m, b and r print a number, with absent shown as 0. B, S
    /// and V print the build name, label and original text. A backslash prints the next character
    /// literally, and any other character is copied as is. A null format means "d".
    /// </summary>
    public string ToString(string format, IFormatProvider formatProvider) {
      StringBuilder result = new StringBuilder(16);
      if (format == null) format = "d";

      for (int i = 0; i < format.Length; i++) {
        char c;
        switch (c = format[i]) {
          case '\\':
            if (i + 1 < format.Length) result.Append(format[++i]);
            break;
          case 'M':
            result.Append(Math.Max(major, 0));
            break;
          case 'm':
            result.Append(Math.Max(minor, 0));
            break;
          case 'b':
            result.Append(Math.Max(build, 0));
            break;
          case 'r':
            result.Append(Math.Max(revision, 0));
            break;
          case 'B':
            result.Append(buildName);
            break;
          case 'S':
            result.Append(suffix);
            break;
          case 'V':
            result.Append(value);
            break;
          // Gives a fixed-width form, with every number zero-padded to eight digits.
          case 'p':
            Append(result, major);
            result.Append('.');
            Append(result, minor);
            result.Append('.');
            Append(result, build);
            result.Append('.');
            Append(result, revision);
            if (suffix != null) {
              result.Append(' ');
              result.Append(suffix);
            }
            break;
          case 'd':
            if (major >= 0) {
              result.Append(major);
              if (minor >= 0) {
                result.Append('.');
                result.Append(minor);
                if (buildName == null && build >= 0) {
                  if (build >= 0) {
                    result.Append('.');
                    result.Append(build);
                    if (revision >= 0) {
                      result.Append('.');
                      result.Append(revision);
                    }
                  }
                } else {
                  if (revision >= 0) {
                    result.Append(" R ");
                    result.Append(revision);
                  }
                }
              }
            }
            if (suffix != null) {
              result.Append(' ');
              result.Append(suffix);
            }
            break;
          default:
            result.Append(c);
            break;
        }
      }
      return result.ToString();
    }
    static private void Append(StringBuilder result, int value) {
      if (value >= 0) {
        // Prefixing eight zeros and keeping the last eight characters pads 42 to "00000042". An
        // absent value becomes eight spaces, so the columns stay aligned.
        string s = "00000000";
        s += value;
        result.Append(s.Substring(s.Length - 8));
      } else {
        result.Append("        ");
      }
    }
    #endregion
    #region [  Compare   ]
    public int CompareWith(ComponentVersion version) {
      return CompareTo(version);
    }

    public int CompareWith(System.Version version) {
      return CompareTo(version);
    }

    /// <summary>
    /// Strings and System.Version values are converted first. Null, other types, or values that
    /// fail to convert all compare as greater, returning 1.
    /// </summary>
    public int CompareTo(object obj) {
      if (obj == null)
        return 1;

      ComponentVersion v = obj as ComponentVersion;
      if (v == null) {
        if (obj is string) {
          try {
            v = new ComponentVersion(obj as string);
          } catch {
            return 1;
          }
        }
        else if (obj is System.Version) {
          try {
            v = new ComponentVersion((System.Version) obj);
          } catch {
            return 1;
          }
        }
        if (v == null)
          return 1;
      }

      int result = 
        (this.Major).CompareTo(v.Major);
      if (result != 0) return result;
      result = 
        (this.Minor).CompareTo(v.Minor);
      if (result != 0) return result;
      result = 
        (this.Build).CompareTo(v.Build);
      if (result != 0) return result;
      result = 
        (this.Revision).CompareTo(v.Revision);
      if (result != 0) return result;

      // If the numbers match, a null label sorts before any label and two null labels are equal.
      if (this.Label == null)
        return v.Label == null ? 0 : -1;

      return this.Label.CompareTo(v.Label);
    }
    #endregion

    public System.Version ToSystemVersion() {
      // System.Version accepts only two to four dot-separated integers, so this throws for text
      // with spaces, an R part or a label.
      System.Version result = new System.Version(value);
      return result;
    }
  }
}
