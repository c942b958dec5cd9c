/*
 * Each RPC converts its message with GrpcTypeConverter, relays the call to a client adapter and
 * converts the answer back. CreateSession pairs a fresh client adapter with a queue of compliance
 * reports under a GUID id, and every session call looks that pair up first. Checkout,
 * CheckoutUsingServerProduct and StartLicensingWizard store their results, plus the reports
 * drained from the queue, under a second GUID. GetCheckoutResult reads one item back from that
 * store. Calls without a session id share one lazily created adapter. Unknown ids fail with
 * NotFound.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Answers the gRPC calls of <see cref="NilmCompatibilityService"/> by relaying them to the
  /// licence-manager client through the adapters. Calls may run concurrently.
  /// </summary>
  internal sealed class LicenseServerRequestHandler : NilmCompatibilityService.NilmCompatibilityServiceBase
  {
    /// <summary>
    /// Used only by Shutdown, to raise the shutdown signal.
    /// </summary>
    private readonly ILicenseServer _licenseServer;

    /// <summary>
    /// Keyed by the GUID text returned from CreateSession. Only DeleteSession removes entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();

    /// <summary>
    /// Each entry holds its own results and reports and no reference to its session. A checkout id
    /// therefore stays readable after DeleteSession.
    /// </summary>
    private readonly ConcurrentDictionary<string, StoredCheckout> _checkouts = new ConcurrentDictionary<string, StoredCheckout>();

    /// <summary>
    /// Serves the calls that carry no session id; made on first use by <see cref="NilmClientAdapterFactory"/>.
    /// </summary>
    private INilmClientAdapter _clientAdapter;

    public LicenseServerRequestHandler(ILicenseServer licenseServer, ILoggerAdapter loggerAdapter)
    {
      _licenseServer = licenseServer;
      // Built here with the given logger. The property setter lets tests put another converter in
      // its place.
      GrpcTypeConverter = new GrpcTypeConverter(loggerAdapter);
    }

    /// <summary>
    /// Both the per-session adapters and the shared adapter come from this factory. A replacement
    /// must therefore be set before the first call; the tests do so in the object initializer.
    /// </summary>
    internal INilmClientAdapterFactory NilmClientAdapterFactory { get; set; } = new NilmClientAdapterFactory();

    internal IGuidAdapter GuidAdapter { get; set; } = new GuidAdapter();

    internal IGrpcTypeConverter GrpcTypeConverter { get; set; }

    /// <summary>
    /// EnsureInitialized may run the factory more than once when first calls race, but only one
    /// adapter is kept and every caller sees that one. The culture is the one current at first use.
    /// </summary>
    private INilmClientAdapter ClientAdapter =>
      LazyInitializer.EnsureInitialized(ref _clientAdapter, () => NilmClientAdapterFactory.Create(CultureInfo.CurrentCulture));

    public override Task<ShutdownResponse> Shutdown(ShutdownRequest request, ServerCallContext context)
    {
      // The start waits on ShutdownRequested and stops the server once this call has answered.
      _licenseServer.SetShutdownRequested();
      return Task.FromResult(new ShutdownResponse());
    }

    public override Task<CreateSessionResponse> CreateSession(CreateSessionRequest request, ServerCallContext context)
    {
      // Each session gets its own adapter and its own queue, so reports from one session never end
      // up in another's checkouts.
      var session = new Session(NilmClientAdapterFactory.Create(CultureInfo.CurrentCulture), new ConcurrentQueue<string>());
      // Registered before the id is published, so no report this client produces can miss the
      // queue.
      session.ClientAdapter.AddComplianceDataConsumer(session.ComplianceData);
      string sessionId = GuidAdapter.NewGuid().ToString();
      _sessions[sessionId] = session;
      return Task.FromResult(new CreateSessionResponse { SessionId = sessionId });
    }

    public override Task<DeleteSessionResponse> DeleteSession(DeleteSessionRequest request, ServerCallContext context)
    {
      // An id that is unknown or already deleted fails with NotFound. Checkouts stored for the
      // session stay readable.
      if (!_sessions.TryRemove(request.SessionId, out _))
      {
        throw UnknownId("session", request.SessionId);
      }

      return Task.FromResult(new DeleteSessionResponse());
    }

    public override Task<CheckoutResponse> Checkout(V1.CheckoutRequest request, ServerCallContext context)
    {
      Session session = Find(_sessions, "session", request.SessionId);
      // All items are converted in request order. The demo start mode is converted separately and
      // applies to the whole checkout.
      INilmCheckoutResultsAdapter results = session.ClientAdapter.Checkout(
        ConvertCheckoutData(request.CheckoutData),
        GrpcTypeConverter.ConvertGrpcDemoStartModeToNilmDemoStartMode(request.DemoStartMode));
      return Task.FromResult(new CheckoutResponse { Id = StoreCheckout(session, results) });
    }

    public override Task<CheckoutUsingServerProductResponse> CheckoutUsingServerProduct(CheckoutUsingServerProductRequest request, ServerCallContext context)
    {
      Session session = Find(_sessions, "session", request.SessionId);
      // This path takes no demo start mode.
      INilmCheckoutResultsAdapter results = session.ClientAdapter.CheckoutUsingServerProduct(ConvertCheckoutData(request.CheckoutData));
      return Task.FromResult(new CheckoutUsingServerProductResponse { Id = StoreCheckout(session, results) });
    }

    public override Task<GetCheckoutResultResponse> GetCheckoutResult(GetCheckoutResultRequest request, ServerCallContext context)
    {
      StoredCheckout checkout = Find(_checkouts, "checkout", request.Id);
      // The caller sends the item again. It is converted exactly as at checkout, so the stored
      // results can be asked about it.
      CheckoutRequest checkoutRequest = GrpcTypeConverter.ConvertGrpcCheckoutDataToNilmCheckoutRequest(request.CheckoutData);

      // No result comes back for a request that was not part of the checkout, and the field stays unset.
      V1.CheckoutResult checkoutResult = GrpcTypeConverter.ConvertNilmCheckoutResultsToGrpcCheckoutResults(
        new[] { checkoutRequest },
        checkout.Results,
        checkout.ComplianceData).FirstOrDefault();
      // A null result leaves CheckoutResult unset, which the tests read as null.
      return Task.FromResult(new GetCheckoutResultResponse { CheckoutResult = checkoutResult });
    }

    public override Task<CheckinResponse> Checkin(CheckinRequest request, ServerCallContext context)
    {
      // Find throws before any conversion, so an unknown session never reaches a client.
      Find(_sessions, "session", request.SessionId).ClientAdapter.Checkin(ConvertCheckoutData(request.CheckoutData));
      return Task.FromResult(new CheckinResponse());
    }

    public override Task<CheckinUsingServerProductResponse> CheckinUsingServerProduct(CheckinUsingServerProductRequest request, ServerCallContext context)
    {
      Find(_sessions, "session", request.SessionId).ClientAdapter.CheckinUsingServerProduct(ConvertCheckoutData(request.CheckoutData));
      return Task.FromResult(new CheckinUsingServerProductResponse());
    }

    public override Task<StartLicensingWizardResponse> StartLicensingWizard(StartLicensingWizardRequest request, ServerCallContext context)
    {
      Session session = Find(_sessions, "session", request.SessionId);
      // Kept as a list because it is used twice: by the wizard and by the response conversion.
      // Both see the same order.
      List<CheckoutRequest> checkoutRequests = ConvertCheckoutData(request.CheckoutData);
      // The wizard is given the UI culture. The adapters themselves were created with
      // CurrentCulture.
      INilmCheckoutResultsAdapter results = session.ClientAdapter.StartLicensingWizard(
        checkoutRequests,
        GrpcTypeConverter.ConvertGrpcCustomWizardInfoToNilmCustomWizardInfo(request.CustomInfo),
        CultureInfo.CurrentUICulture,
        out IWizardResponseAdapter wizardResponse);
      // The initializer runs in order, so StoreCheckout drains the reports produced during the
      // wizard before the wizard response is converted.
      return Task.FromResult(new StartLicensingWizardResponse
      {
        CheckoutId = StoreCheckout(session, results),
        WizardResponse = GrpcTypeConverter.ConvertNilmWizardResponseToGrpcWizardResponse(wizardResponse, checkoutRequests),
      });
    }

    public override Task<IsBlockedGuestResponse> IsBlockedGuest(IsBlockedGuestRequest request, ServerCallContext context)
    {
      bool isBlockedGuest = Find(_sessions, "session", request.SessionId).ClientAdapter.IsBlockedGuest(request.ShowUi);
      return Task.FromResult(new IsBlockedGuestResponse { IsBlockedGuest = isBlockedGuest });
    }

    public override Task<GetVlaPolicyValueResponse> GetVlaPolicyValue(GetVlaPolicyValueRequest request, ServerCallContext context)
    {
      Session session = Find(_sessions, "session", request.SessionId);
      var response = new GetVlaPolicyValueResponse();
      foreach (var result in session.ClientAdapter.GetVlaPolicyValue(request.PolicyGuid, request.ClientPolicyVersion, request.Timeout))
      {
        // Protobuf strings reject null, and the optional ints are left unset when they have no value.
        var grpcResult = new V1.VlaPolicyResult
        {
          ServerName = result.ServerName ?? string.Empty,
          ResultString = result.ResultString ?? string.Empty,
          Status = GrpcTypeConverter.ConvertNilmVlaPolicyStatusToGrpcVlaPolicyStatus(result.Status),
        };
        // A missing value leaves the field unset, so HasServerPolicyVersion reads false at the
        // client. The tests check this.
        if (result.ServerPolicyVersion.HasValue)
        {
          grpcResult.ServerPolicyVersion = result.ServerPolicyVersion.Value;
        }

        if (result.ResultInt.HasValue)
        {
          grpcResult.ResultInt = result.ResultInt.Value;
        }

        response.Result.Add(grpcResult);
      }

      return Task.FromResult(response);
    }

    public override Task<GetLicenseFileDirectoryResponse> GetLicenseFileDirectory(GetLicenseFileDirectoryRequest request, ServerCallContext context)
    {
      // Uses the shared adapter, since this request carries no session id.
      return Task.FromResult(new GetLicenseFileDirectoryResponse { LicenseFileDirectory = ClientAdapter.LicenseFileDirectory });
    }

    public override Task<GetCurrentUserInfoResponse> GetCurrentUserInfo(GetCurrentUserInfoRequest request, ServerCallContext context)
    {
      // userInfo is converted only when a user is logged in. Otherwise UserInfo stays unset.
      var response = new GetCurrentUserInfoResponse { IsUserLoggedIn = ClientAdapter.GetCurrentUserInfo(out UserInfo userInfo) };
      if (response.IsUserLoggedIn)
      {
        response.UserInfo = GrpcTypeConverter.ConvertNilmUserInfoToGrpcUserInfo(userInfo);
      }

      return Task.FromResult(response);
    }

    public override Task<ReloadLicenseInformationResponse> ReloadLicenseInformation(ReloadLicenseInformationRequest request, ServerCallContext context)
    {
      ClientAdapter.ReloadLicenseInformation();
      return Task.FromResult(new ReloadLicenseInformationResponse());
    }

    public override Task<GetPackageInfoForComponentResponse> GetPackageInfoForComponent(GetPackageInfoForComponentRequest request, ServerCallContext context)
    {
      // A version string that Version rejects, such as "1" in the tests, throws here, and the
      // client sees the call fail with an RpcException.
      IEnumerable<PackageInfo> packageInfos = ClientAdapter.GetPackageInfoForComponent(request.ComponentName, new Version(request.Version));
      return Task.FromResult(new GetPackageInfoForComponentResponse
      {
        PackageInfos = { packageInfos.Select(GrpcTypeConverter.ConvertNilmPackageInfoToGrpcPackageInfo) },
      });
    }

    public override Task<GetSerialNumberResponse> GetSerialNumber(GetSerialNumberRequest request, ServerCallContext context)
    {
      bool found = ClientAdapter.GetSerialNumber(request.LicenseName, new Version(request.Version), out SerialNumberInfo serialNumberInfo);
      return Task.FromResult(CreateSerialNumberResponse(found, serialNumberInfo));
    }

    public override Task<GetSerialNumberResponse> GetSerialNumberForServerCheckout(GetSerialNumberRequest request, ServerCallContext context)
    {
      bool found = ClientAdapter.GetSerialNumberForServerCheckout(request.LicenseName, new Version(request.Version), out SerialNumberInfo serialNumberInfo);
      return Task.FromResult(CreateSerialNumberResponse(found, serialNumberInfo));
    }

    public override Task<GetEntitlementLineIdResponse> GetEntitlementLineId(GetEntitlementLineIdRequest request, ServerCallContext context)
    {
      string entitlementLineId = ClientAdapter.GetEntitlementLineId(request.LicenseName, new Version(request.Version));
      // Protobuf strings reject null, so a missing id is sent as an empty string.
      return Task.FromResult(new GetEntitlementLineIdResponse { EntitlementLineId = entitlementLineId ?? string.Empty });
    }

    /// <summary>
    /// One lookup for both dictionaries. The kind only labels the error, for example "Unknown
    /// checkout id 'x'."
    /// </summary>
    private static T Find<T>(ConcurrentDictionary<string, T> entries, string kind, string id)
    {
      return entries.TryGetValue(id, out T entry) ? entry : throw UnknownId(kind, id);
    }

    private static RpcException UnknownId(string kind, string id)
    {
      // NotFound lets the client tell a bad id apart from a failed call.
      return new RpcException(new Status(StatusCode.NotFound, $"Unknown {kind} id '{id}'."));
    }

    private List<CheckoutRequest> ConvertCheckoutData(IEnumerable<CheckoutData> checkoutData)
    {
      // Materialized so that every item is converted once, in request order, before the client is
      // called.
      return checkoutData.Select(GrpcTypeConverter.ConvertGrpcCheckoutDataToNilmCheckoutRequest).ToList();
    }

    /// <summary>
    /// Keeps the results under a new checkout id, together with the compliance reports that the
    /// session's client has produced since the last checkout.
    /// </summary>
    private string StoreCheckout(Session session, INilmCheckoutResultsAdapter results)
    {
      var complianceData = new List<string>();
      // Takes every report queued so far, oldest first. A report queued after the loop ends goes
      // to the session's next checkout.
      while (session.ComplianceData.TryDequeue(out string report))
      {
        complianceData.Add(report);
      }

      string checkoutId = GuidAdapter.NewGuid().ToString();
      // The reports are copied into a list, so the stored checkout no longer changes with the
      // queue.
      _checkouts[checkoutId] = new StoredCheckout(results, complianceData);
      return checkoutId;
    }

    private GetSerialNumberResponse CreateSerialNumberResponse(bool found, SerialNumberInfo serialNumberInfo)
    {
      var response = new GetSerialNumberResponse { IsSerialNumberFound = found };
      // When nothing is found, SerialNumberInfo stays unset and reaches the client as null.
      if (found)
      {
        response.SerialNumberInfo = GrpcTypeConverter.ConvertNilmSerialNumberInfoToGrpcSerialNumberInfo(serialNumberInfo);
      }

      return response;
    }

    /// <summary>
    /// Pairs a session's adapter with the queue that adapter fills with compliance reports.
    /// </summary>
    private sealed record Session(INilmClientAdapter ClientAdapter, ConcurrentQueue<string> ComplianceData);

    /// <summary>
    /// What GetCheckoutResult reads: the results, plus the reports taken at checkout time.
    /// </summary>
    private sealed record StoredCheckout(INilmCheckoutResultsAdapter Results, IReadOnlyList<string> ComplianceData);
  }
}
