using System.Threading.Tasks;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Starts the license server with the key-file id given by the parent process and runs it until
  /// the Shutdown RPC.
  /// </summary>
  internal static class Program
  {
    private static async Task<int> Main(string[] args)
    {
      var licenseServer = new LicenseServer(args.Length > 0 ? args[0] : null);
      if (!licenseServer.StartServer())
      {
        return 1;
      }

      await licenseServer.ShutdownRequested;

      // Stopping closes the key file, which deletes it.
      await licenseServer.StopServerAsync();
      return 0;
    }
  }
}
