using System;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Class that can generate a new Guid
  /// </summary>
  internal sealed class GuidAdapter : IGuidAdapter
  {
    /// <summary>
    /// Request to create a new Guid
    /// </summary>
    /// <returns>
    /// new Guid
    /// </returns>
    public Guid NewGuid()
    {
      // A fresh random Guid on every call; kept behind an interface so tests can supply fixed
      // values.
      return Guid.NewGuid();
    }
  }
}
