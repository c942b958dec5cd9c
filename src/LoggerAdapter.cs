using Microsoft.Extensions.Logging;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Forwards log messages to the server's logger.
  /// </summary>
  internal sealed class LoggerAdapter : ILoggerAdapter
  {
    public LoggerAdapter(ILogger<ILicenseServer> logger)
    {
      InnerLogger = logger;
    }

    private ILogger<ILicenseServer> InnerLogger { get; }

    public void Log(LogLevel logLevel, string message)
    {
      // The message is passed as an argument, so braces in it are not read as placeholders.
      InnerLogger.Log(logLevel, "{Message}", message);
    }
  }
}
