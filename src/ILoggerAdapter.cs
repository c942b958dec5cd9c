using Microsoft.Extensions.Logging;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Writes log messages.
  /// </summary>
  internal interface ILoggerAdapter
  {
    void Log(LogLevel logLevel, string message);
  }
}
