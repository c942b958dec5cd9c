/*
 * Covers LicenseServer's behaviour when gRPC fails to start, and its default key-file name.
 */
using System;
using System.Threading.Tasks;
using Grpc.Core;

namespace NationalInstruments.LicenseManagement.NilmCompatibility.Tests
{
  public sealed class LicenseServerTests
  {
    [Fact]
    public async Task StartServer_WhenGrpcFailsToStart_WritesTheErrorIntoTheKeyFile()
    {
      // A fresh id keeps this test's key file apart from every other run.
      var server = new LicenseServer("nilm-tests-" + Guid.NewGuid().ToString("N")) { GrpcServerAdapterFactory = new FailingServerFactory() };

      // StartServer still returns true when the server factory throws; the error text is written
      // into the key file instead of a port.
      Assert.True(server.StartServer());

      Assert.Contains("no port here", ServerFixture.ReadKeyFile(server.KeyFileName));
      await server.StopServerAsync();
    }

    [Fact]
    public void KeyFileName_WithoutId_IsTheDefault()
    {
      // A null or empty id both give the default name.
      Assert.Equal("LicenseServerKey.txt", new LicenseServer(null).KeyFileName);
      Assert.Equal("LicenseServerKey.txt", new LicenseServer(string.Empty).KeyFileName);
    }

    private sealed class FailingServerFactory : IGrpcServerAdapterFactory
    {
      public IGrpcServerAdapter Create(ServerServiceDefinition serviceDefinition, ServerPort port) => throw new InvalidOperationException("no port here");
    }
  }
}
