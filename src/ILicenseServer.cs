using System.Threading.Tasks;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// The server that answers the compatibility service's gRPC calls.
  /// </summary>
  public interface ILicenseServer
  {
    int BoundPort { get; }

    string KeyFileName { get; }

    Task ShutdownRequested { get; }

    bool StartServer();

    Task StopServerAsync();

    void SetShutdownRequested();
  }
}
