// Stand-in for the licence-manager client library's version type (see README.md).
using System;
using System.Globalization;
using System.Linq;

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
      : this(Parse(version))
    {
    }

    private Version(short[] parts)
      : this(parts[0], parts[1], parts[2])
    {
    }

    public override string ToString() => $"{Major}.{Minor}.{Tiny}";

    private static short[] Parse(string version)
    {
      string[] parts = version.Split('.');
      if (parts.Length < 2 || parts.Length > 3)
      {
        throw new FormatException($"'{version}' is not a version of the form major.minor[.tiny].");
      }

      return new[] { parts[0], parts[1], parts.Length == 3 ? parts[2] : "0" }
        .Select(part => short.Parse(part, NumberStyles.None, CultureInfo.InvariantCulture))
        .ToArray();
    }
  }
}
