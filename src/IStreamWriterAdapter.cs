using System;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Writes text lines to a stream.
  /// </summary>
  internal interface IStreamWriterAdapter : IDisposable
  {
    void WriteLine(string value);

    void Flush();
  }
}
