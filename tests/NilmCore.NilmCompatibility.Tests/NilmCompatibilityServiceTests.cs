/*
 * The tests share one ServerFixture, which xUnit creates once for the class, and one client on it.
 * The fixture's server therefore also carries state from earlier tests, which is why each test
 * makes its own session. One test instead starts the assembly as a separate process, to check
 * startup through the key file and shutdown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;

namespace NationalInstruments.LicenseManagement.NilmCompatibility.Tests
{
  /// <summary>
  /// The service's RPCs over gRPC, against the started server and the stand-in client library.
  /// </summary>
  public sealed class NilmCompatibilityServiceTests : IClassFixture<ServerFixture>
  {
    private readonly ServerFixture _fixture;

    private readonly NilmCompatibilityService.NilmCompatibilityServiceClient _client;

    public NilmCompatibilityServiceTests(ServerFixture fixture)
    {
      _fixture = fixture;
      _client = fixture.Client;
    }

    [Fact]
    public async Task Start_WritesPortToKeyFile_AndShutdownEndsProcessAndRemovesKeyFile()
    {
      // A unique key-file id, so a parallel or earlier run cannot supply a stale port.
      string keyFileId = "nilm-tests-" + Guid.NewGuid().ToString("N");
      string programPath = typeof(LicenseServer).Assembly.Location;
      using Process process = Process.Start("dotnet", new[] { programPath, keyFileId });
      try
      {
        string keyFileName = keyFileId + ".txt";
        // Waits for content, not just the file, because the file can exist before the port is
        // written. If the 30 seconds pass, the read or the parse below fails the test.
        SpinWait.SpinUntil(() => File.Exists(ServerFixture.KeyFilePath(keyFileName)) && ServerFixture.ReadKeyFile(keyFileName).Length > 0, 30000);
        // The port is read from the key file, the same way a real client finds the server.
        var channel = new Channel("localhost", int.Parse(ServerFixture.ReadKeyFile(keyFileName)), ChannelCredentials.Insecure);
        var client = new NilmCompatibilityService.NilmCompatibilityServiceClient(channel);

        Assert.NotEmpty(client.CreateSession(new CreateSessionRequest()).SessionId);
        // After Shutdown the process must exit with code 0 on its own, and it must have removed
        // its key file.
        client.Shutdown(new ShutdownRequest());

        Assert.True(process.WaitForExit(30000));
        Assert.Equal(0, process.ExitCode);
        Assert.False(File.Exists(ServerFixture.KeyFilePath(keyFileName)));
        await channel.ShutdownAsync();
      }
      finally
      {
        // A server that did not stop is ended, so that it does not outlive the test run.
        process.Kill();
      }
    }

    [Fact]
    public void Shutdown_CompletesShutdownRequested()
    {
      // Only the signal is checked here. The shared fixture server is not asked to stop.
      _client.Shutdown(new ShutdownRequest());

      Assert.True(_fixture.Server.ShutdownRequested.IsCompleted);
    }

    [Fact]
    public void Sessions_AreDistinct_AndADeletedSessionFailsCalls()
    {
      string sessionId = NewSession();
      // Each CreateSession call yields a new GUID.
      Assert.NotEqual(sessionId, NewSession());

      _client.DeleteSession(new DeleteSessionRequest { SessionId = sessionId });

      // A deleted session fails with NotFound, not with a generic error.
      var error = Assert.Throws<RpcException>(() => _client.Checkout(new V1.CheckoutRequest { SessionId = sessionId, CheckoutData = { Item("a") } }));
      Assert.Equal(StatusCode.NotFound, error.StatusCode);
    }

    [Fact]
    public void Checkout_ThenGetCheckoutResult_GivesEachItemItsOwnRefusal()
    {
      CheckoutData withClientId = Item("component", clientId: "client-7");
      CheckoutData package = Item("package", type: V1.RequestType.Package);
      string id = _client.Checkout(new V1.CheckoutRequest
      {
        SessionId = NewSession(),
        CheckoutData = { withClientId, package },
        DemoStartMode = V1.DemoStartMode.DoNotBeginDemo,
      }).Id;

      foreach (CheckoutData item in new[] { withClientId, package })
      {
        V1.CheckoutResult result = _client.GetCheckoutResult(new GetCheckoutResultRequest { Id = id, CheckoutData = item }).CheckoutResult;
        Assert.Equal(item.RequestName, result.CheckoutData.RequestName);
        // "2.1" from Item comes back as "2.1.0".
        Assert.Equal("2.1.0", result.CheckoutData.Version);
        Assert.Equal(V1.CheckoutStatus.Failure, result.Status);
        Assert.Contains(item.RequestName, result.FailureMessage);
      }

      Assert.Equal("client-7", _client.GetCheckoutResult(new GetCheckoutResultRequest { Id = id, CheckoutData = withClientId }).CheckoutResult.CheckoutData.ClientId);
      Assert.Equal(V1.RequestType.Package, _client.GetCheckoutResult(new GetCheckoutResultRequest { Id = id, CheckoutData = package }).CheckoutResult.CheckoutData.RequestType);
      // An item that was not part of the checkout leaves CheckoutResult unset.
      Assert.Null(_client.GetCheckoutResult(new GetCheckoutResultRequest { Id = id, CheckoutData = Item("other") }).CheckoutResult);
    }

    [Fact]
    public void CheckoutUsingServerProduct_ThenCheckinBothWays()
    {
      string sessionId = NewSession();
      string id = _client.CheckoutUsingServerProduct(new CheckoutUsingServerProductRequest { SessionId = sessionId, CheckoutData = { Item("served") } }).Id;

      V1.CheckoutResult result = _client.GetCheckoutResult(new GetCheckoutResultRequest { Id = id, CheckoutData = Item("served") }).CheckoutResult;
      Assert.Equal(V1.CheckoutStatus.Failure, result.Status);

      // No assertions: checkin in both forms must simply complete without an RpcException.
      _client.CheckinUsingServerProduct(new CheckinUsingServerProductRequest { SessionId = sessionId, CheckoutData = { Item("served") } });
      _client.Checkin(new CheckinRequest { SessionId = sessionId, CheckoutData = { Item("served") } });
    }

    [Fact]
    public void StartLicensingWizard_GivesACheckoutIdAndOneActivationResultPerRequest()
    {
      StartLicensingWizardResponse response = _client.StartLicensingWizard(new StartLicensingWizardRequest
      {
        SessionId = NewSession(),
        CheckoutData = { Item("first"), Item("second") },
        CustomInfo = new V1.CustomWizardInfo { WizardMode = V1.WizardMode.ActivateAll, ProductName = "product", Version = "3.0" },
      });

      Assert.False(response.WizardResponse.ActivationAttempted);
      Assert.Equal(new[] { "first", "second" }, response.WizardResponse.ActivationResults.Select(r => r.CheckoutData.RequestName));
      Assert.All(response.WizardResponse.ActivationResults, r => Assert.Equal(V1.ActivationResult.Failure, r.ActivationResult));
      // The wizard's checkout is stored like any other and can be read by its id.
      Assert.NotNull(_client.GetCheckoutResult(new GetCheckoutResultRequest { Id = response.CheckoutId, CheckoutData = Item("second") }).CheckoutResult);
    }

    [Fact]
    public void SessionQueries_AnswerWhatTheClientGives()
    {
      string sessionId = NewSession();

      Assert.False(_client.IsBlockedGuest(new IsBlockedGuestRequest { SessionId = sessionId, ShowUi = true }).IsBlockedGuest);
      // A session query with no matching policy results returns an empty list, not an error.
      Assert.Empty(_client.GetVlaPolicyValue(new GetVlaPolicyValueRequest { SessionId = sessionId, PolicyGuid = Guid.NewGuid().ToString(), Timeout = 10 }).Result);
    }

    [Fact]
    public void QueriesWithoutSession_AnswerWhatTheClientGives()
    {
      // The shared adapter's directory must match Client.LicenseFileDirectory.
      Assert.Equal(Client.LicenseFileDirectory, _client.GetLicenseFileDirectory(new GetLicenseFileDirectoryRequest()).LicenseFileDirectory);
      GetCurrentUserInfoResponse user = _client.GetCurrentUserInfo(new GetCurrentUserInfoRequest());
      Assert.False(user.IsUserLoggedIn);
      // No logged-in user means UserInfo stays unset.
      Assert.Null(user.UserInfo);
      _client.ReloadLicenseInformation(new ReloadLicenseInformationRequest());
      Assert.Empty(_client.GetPackageInfoForComponent(new GetPackageInfoForComponentRequest { ComponentName = "component", Version = "1.2.3" }).PackageInfos);
      // The one-part version "1" is rejected while being parsed, so the call fails.
      Assert.Throws<RpcException>(() => _client.GetPackageInfoForComponent(new GetPackageInfoForComponentRequest { ComponentName = "component", Version = "1" }));
      // Not found leaves SerialNumberInfo unset.
      Assert.Null(_client.GetSerialNumber(new GetSerialNumberRequest { LicenseName = "licence", Version = "1.0" }).SerialNumberInfo);
      Assert.False(_client.GetSerialNumberForServerCheckout(new GetSerialNumberRequest { LicenseName = "licence", Version = "1.0" }).IsSerialNumberFound);
      Assert.Equal(string.Empty, _client.GetEntitlementLineId(new GetEntitlementLineIdRequest { LicenseName = "licence", Version = "1.0" }).EntitlementLineId);
    }

    internal static CheckoutData Item(string name, V1.RequestType type = V1.RequestType.Unspecified, string clientId = "")
    {
      // Defaults to an unset request type, which the converter reads as Permanent, and an empty
      // client id. The version "2.1" explains the "2.1.0" asserted above.
      return new CheckoutData { RequestName = name, Version = "2.1", RequestType = type, ClientId = clientId };
    }

    private string NewSession()
    {
      // Every test that uses sessions makes its own, so no two tests share a compliance queue on
      // the fixture's server.
      return _client.CreateSession(new CreateSessionRequest()).SessionId;
    }
  }
}
