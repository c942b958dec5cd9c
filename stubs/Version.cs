// Stand-in for the licence-manager client library's version type (see README.md).
using System;
using System.Globalization;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// A product version of two or three parts; compared by value.
  /// </summary>
  public sealed record Version(short Major, short Minor, short Tiny)
  {
    /// <summary>
    /// Parses "major.minor" (tiny 0) or "major.minor.tiny"; any other form throws.
    /// </summary>
    public Version(string version)
      : this(Part(version, 0), Part(version, 1), Part(version, 2))
    {
    }

    public override string ToString() => $"{Major}.{Minor}.{Tiny}";

    private static short Part(string version, int index)
    {
      string[] parts = version.Split('.');
      if (parts.Length < 2 || parts.Length > 3)
      {
        throw new FormatException($"'{version}' is not a version of the form major.minor[.tiny].");
      }

      return index < parts.Length ? short.Parse(parts[index], NumberStyles.None, CultureInfo.InvariantCulture) : (short)0;
    }
  }
}
