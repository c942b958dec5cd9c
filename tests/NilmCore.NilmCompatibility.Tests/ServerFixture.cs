using System;
using System.Globalization;
using System.IO;
using Grpc.Core;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;

namespace NationalInstruments.LicenseManagement.NilmCompatibility.Tests
{
  /// <summary>
  /// Starts the real license server, as the program does, and connects a gRPC client to the port
  /// that it writes into its key file.
  /// </summary>
  public sealed class ServerFixture : IDisposable
  {
    public ServerFixture()
    {
      Server = new LicenseServer("nilm-tests-" + Guid.NewGuid().ToString("N"));
      Assert.True(Server.StartServer());
      Channel = new Channel("localhost", int.Parse(ReadKeyFile(Server.KeyFileName), CultureInfo.InvariantCulture), ChannelCredentials.Insecure);
      Client = new NilmCompatibilityService.NilmCompatibilityServiceClient(Channel);
    }

    public LicenseServer Server { get; }

    public Channel Channel { get; }

    public NilmCompatibilityService.NilmCompatibilityServiceClient Client { get; }

    public static string KeyFilePath(string keyFileName) => Path.Combine(Path.GetTempPath(), keyFileName);

    public static string ReadKeyFile(string keyFileName)
    {
      // The server holds the file open for its lifetime and shares it for reading.
      using var stream = new FileStream(KeyFilePath(keyFileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
      using var reader = new StreamReader(stream);
      return reader.ReadToEnd().Trim();
    }

    public void Dispose()
    {
      Channel.ShutdownAsync().Wait();
      Server.StopServerAsync().Wait();
    }
  }
}
