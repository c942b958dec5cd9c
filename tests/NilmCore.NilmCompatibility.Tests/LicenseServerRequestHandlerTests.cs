/*
 * Calls the handler's methods directly, without a gRPC transport, passing a null ServerCallContext
 * because the handler never reads it. A FindingClientAdapter serves as the factory, so every
 * session and the shared adapter are the same recording client. The tests check which calls reach
 * it, and that what it returns is converted correctly.
 */
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;

namespace NationalInstruments.LicenseManagement.NilmCompatibility.Tests
{
  /// <summary>
  /// The handler's branches for what the stand-in never finds, through a client that finds it.
  /// </summary>
  public sealed class LicenseServerRequestHandlerTests
  {
    private readonly FindingClientAdapter _clientAdapter = new FindingClientAdapter();

    private readonly LicenseServerRequestHandler _handler;

    public LicenseServerRequestHandlerTests()
    {
      // LicenseServer(null) only satisfies the constructor, since Shutdown is never called here.
      // The factory is replaced before the first call, so the lazy shared adapter comes from it
      // too.
      _handler = new LicenseServerRequestHandler(new LicenseServer(null), new RecordingLogger()) { NilmClientAdapterFactory = _clientAdapter };
    }

    [Fact]
    public async Task Checkout_KeepsTheComplianceReportsOfItsSessionWithItsResults()
    {
      string sessionId = (await _handler.CreateSession(new CreateSessionRequest(), null)).SessionId;
      // The gRPC demo start mode is sent so the test can see its converted value in the recorded
      // call.
      string id = (await _handler.Checkout(new V1.CheckoutRequest { SessionId = sessionId, CheckoutData = { NilmCompatibilityServiceTests.Item("granted") }, DemoStartMode = V1.DemoStartMode.BeginOnlySameVersionDemo }, null)).Id;

      V1.CheckoutResult result = (await _handler.GetCheckoutResult(new GetCheckoutResultRequest { Id = id, CheckoutData = NilmCompatibilityServiceTests.Item("granted") }, null)).CheckoutResult;

      Assert.Equal(V1.CheckoutStatus.Success, result.Status);
      // The report reached the result only because StoreCheckout drained the session's queue into
      // the stored checkout.
      Assert.Equal("granted", Assert.Single(result.ComplianceData).ComponentName);
      // Only one call is recorded: GetCheckoutResult reads the stored results and never calls the
      // client again.
      Assert.Equal("Checkout granted BeginOnlySameVersionDemo", Assert.Single(_clientAdapter.Calls));
    }

    [Fact]
    public async Task Calls_ReachTheClient()
    {
      string sessionId = (await _handler.CreateSession(new CreateSessionRequest(), null)).SessionId;

      await _handler.Checkin(new CheckinRequest { SessionId = sessionId, CheckoutData = { NilmCompatibilityServiceTests.Item("in") } }, null);
      await _handler.CheckinUsingServerProduct(new CheckinUsingServerProductRequest { SessionId = sessionId, CheckoutData = { NilmCompatibilityServiceTests.Item("served") } }, null);
      await _handler.ReloadLicenseInformation(new ReloadLicenseInformationRequest(), null);

      // Session calls and the session-less reload reach the same client here, so one list shows
      // their order.
      Assert.Equal(new[] { "Checkin in", "CheckinUsingServerProduct served", "ReloadLicenseInformation" }, _clientAdapter.Calls);
      // ShowUi is passed through, and the client's true comes back unchanged.
      Assert.True((await _handler.IsBlockedGuest(new IsBlockedGuestRequest { SessionId = sessionId, ShowUi = true }, null)).IsBlockedGuest);
    }

    [Fact]
    public async Task Queries_ConvertWhatTheClientFinds()
    {
      string sessionId = (await _handler.CreateSession(new CreateSessionRequest(), null)).SessionId;

      var vla = (await _handler.GetVlaPolicyValue(new GetVlaPolicyValueRequest { SessionId = sessionId, ClientPolicyVersion = 3 }, null)).Result;
      // A null ServerName arrives as an empty string. A missing ResultInt leaves HasResultInt
      // false, while a present version is set.
      Assert.Equal((string.Empty, true, 3, false, string.Empty, V1.VlaPolicyStatus.Timeout), (vla[0].ServerName, vla[0].HasServerPolicyVersion, vla[0].ServerPolicyVersion, vla[0].HasResultInt, vla[0].ResultString, vla[0].Status));
      // Here the version is missing, so HasServerPolicyVersion is false, while the ResultInt of 42
      // is set.
      Assert.Equal(("server", false, true, 42, "value"), (vla[1].ServerName, vla[1].HasServerPolicyVersion, vla[1].HasResultInt, vla[1].ResultInt, vla[1].ResultString));

      Assert.Equal("Lovelace", (await _handler.GetCurrentUserInfo(new GetCurrentUserInfoRequest(), null)).UserInfo.LastName);
      V1.PackageInfo package = (await _handler.GetPackageInfoForComponent(new GetPackageInfoForComponentRequest { ComponentName = "component", Version = "5.1.2" }, null)).PackageInfos.Single();
      // The version is sent back as text in the same three-part form it was given in.
      Assert.Equal(("suite", "5.1.2", "component"), (package.PackageName, package.PackageVersion, package.ProductName));
      GetSerialNumberResponse serial = await _handler.GetSerialNumber(new GetSerialNumberRequest { LicenseName = "licence", Version = "5.1" }, null);
      // "5.1" comes back as "5.1.0" once it has passed through Version.
      Assert.Equal((true, "SN-1", "5.1.0"), (serial.IsSerialNumberFound, serial.SerialNumberInfo.SerialNumber, serial.SerialNumberInfo.Version));
      serial = await _handler.GetSerialNumberForServerCheckout(new GetSerialNumberRequest { LicenseName = "licence", Version = "5.1" }, null);
      // The label shows this answer came through the server-checkout lookup, not the plain one.
      Assert.Equal("licence served", serial.SerialNumberInfo.LicenseName);
      // An empty string is expected, which is also what the handler sends for a null id.
      Assert.Equal(string.Empty, (await _handler.GetEntitlementLineId(new GetEntitlementLineIdRequest { LicenseName = "licence", Version = "5.1" }, null)).EntitlementLineId);
    }
  }
}
