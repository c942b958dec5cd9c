using System;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Creates new Guids.
  /// </summary>
  internal interface IGuidAdapter
  {
    Guid NewGuid();
  }
}
