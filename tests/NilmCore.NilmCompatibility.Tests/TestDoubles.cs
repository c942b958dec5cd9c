/*
 * Provides fake licensing adapters and a recording logger for tests. FindingClientAdapter acts as
 * both factory and client, records checkouts, checkins and reloads in its Calls list, and pushes
 * one compliance record per checkout into the consumer registered through
 * AddComplianceDataConsumer, which must therefore be called before Checkout. Each checkout returns
 * a GrantedResults bound to the first request, which answers fixed values for that request only.
 * Members these tests never call throw NotSupportedException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Logging;
using NationalInstruments.LicenseManagement.Client;

namespace NationalInstruments.LicenseManagement.NilmCompatibility.Tests
{
  internal sealed class RecordingLogger : ILoggerAdapter
  {
    /// <summary>
    /// Every call is appended in order with no level filtering, so tests can assert on the exact
    /// sequence of messages.
    /// </summary>
    public List<(LogLevel Level, string Message)> Entries { get; } = new List<(LogLevel, string)>();

    public void Log(LogLevel logLevel, string message) => Entries.Add((logLevel, message));
  }

  /// <summary>
  /// A successful checkout of one request, which the stand-in never gives.
  /// </summary>
  internal sealed class GrantedResults : INilmCheckoutResultsAdapter
  {
    /// <summary>
    /// A fixed UTC instant lets tests compare expiry values exactly; WhenDoesFullDemoExpire reports
    /// one day after it.
    /// </summary>
    public static readonly DateTime Expiry = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);

    private readonly CheckoutRequest _request;

    public GrantedResults(CheckoutRequest request) => _request = request;

    public CheckoutStatus GetStatus(CheckoutRequest request) => Granted(request, CheckoutStatus.Success);

    public bool IsCheckoutFromServer(CheckoutRequest request) => Granted(request, true);

    public int GetPotentialDemoDays(CheckoutRequest request) => Granted(request, 7);

    public int GetPotentialFullDemoDays(CheckoutRequest request) => Granted(request, 30);

    public bool IsSuccessFromBackupLicense(CheckoutRequest request) => Granted(request, false);

    public bool IsLocalLicenseExpired(CheckoutRequest request) => Granted(request, false);

    public bool ClockRollbackOnLocalSystem(CheckoutRequest request) => Granted(request, false);

    public bool CanExtendDemo(CheckoutRequest request) => Granted(request, true);

    public string GetParentPackageName(CheckoutRequest request) => Granted(request, "suite");

    public DateTime? WhenDoesSuccessExpire(CheckoutRequest request) => Granted<DateTime?>(request, Expiry);

    public DateTime? WhenDoesFullDemoExpire(CheckoutRequest request) => Granted<DateTime?>(request, Expiry.AddDays(1));

    public string GetFailureMessage(CheckoutRequest request) => Granted<string>(request, null);

    /// <summary>
    /// Only the request given to the constructor, compared with ==, gets the value; any other
    /// request throws KeyNotFoundException, so a query about a request that was not checked out
    /// fails instead of returning a default.
    /// </summary>
    private T Granted<T>(CheckoutRequest request, T value) => request == _request ? value : throw new KeyNotFoundException();
  }

  /// <summary>
  /// A client that finds what the stand-in never finds; the calls that these tests make only.
  /// </summary>
  internal sealed class FindingClientAdapter : INilmClientAdapter, INilmClientAdapterFactory
  {
    public string LicenseFileDirectory => throw new NotSupportedException();

    /// <summary>
    /// The culture is ignored and the same instance is returned, so every created client shares one
    /// Calls list and one compliance consumer.
    /// </summary>
    public INilmClientAdapter Create(CultureInfo cultureInfo) => this;

    /// <summary>
    /// Yields two results in this order: a timeout with no server that echoes clientPolicyVersion,
    /// then a success from "server" with version 42 and value "value".
    /// </summary>
    public IEnumerable<VlaPolicyResult> GetVlaPolicyValue(string policyGuid, int clientPolicyVersion, long timeout) => new[]
    {
      new VlaPolicyResult(null, clientPolicyVersion, null, null, VlaPolicyStatus.Timeout),
      new VlaPolicyResult("server", null, 42, "value", VlaPolicyStatus.Success),
    };

    public bool GetCurrentUserInfo(out UserInfo currentUserInfo)
    {
      // Always reports success with the same fixed user.
      currentUserInfo = new UserInfo("Ada", "Lovelace", "Engines");
      return true;
    }

    public IEnumerable<PackageInfo> GetPackageInfoForComponent(string componentName, Version componentVersion) =>
      new[] { new PackageInfo("suite", componentVersion, componentName, "Suite") };

    public bool GetSerialNumber(string licenseName, Version version, out SerialNumberInfo serialNumberInfo)
    {
      serialNumberInfo = new SerialNumberInfo(licenseName, version, "SN-1", "Display");
      return true;
    }

    public string GetEntitlementLineId(string licenseName, Version version) => null;

    public List<string> Calls { get; } = new List<string>();

    public IProducerConsumerCollection<string> ComplianceDataConsumer { get; private set; }

    public void AddComplianceDataConsumer(IProducerConsumerCollection<string> complianceDataConsumer) => ComplianceDataConsumer = complianceDataConsumer;

    /// <summary>
    /// Grants the first request and reports its use to the compliance data consumer.
    /// </summary>
    public INilmCheckoutResultsAdapter Checkout(IEnumerable<CheckoutRequest> checkoutRequests, DemoStartMode demoStartMode)
    {
      // Only the first request is used and the rest are ignored; an empty sequence makes First
      // throw InvalidOperationException.
      CheckoutRequest request = checkoutRequests.First();
      Calls.Add($"Checkout {request.RequestName} {demoStartMode}");
      // Doubled braces are literal in the interpolated string, so a request named "X" produces
      // {"ComponentName":"X","ComponentVersion":{},"ComponentData":[]}; the name is inserted
      // without escaping.
      ComplianceDataConsumer.TryAdd($"{{\"ComponentName\":\"{request.RequestName}\",\"ComponentVersion\":{{}},\"ComponentData\":[]}}");
      return new GrantedResults(request);
    }

    public INilmCheckoutResultsAdapter Checkout(CheckoutRequest checkoutRequest, DemoStartMode demoStartMode) => throw new NotSupportedException();

    public INilmCheckoutResultsAdapter CheckoutUsingServerProduct(IEnumerable<CheckoutRequest> checkoutRequests) => throw new NotSupportedException();

    /// <summary>
    /// Single throws unless exactly one request is passed.
    /// </summary>
    public void Checkin(IEnumerable<CheckoutRequest> checkinRequests) => Calls.Add("Checkin " + checkinRequests.Single().RequestName);

    public void CheckinUsingServerProduct(IEnumerable<CheckoutRequest> checkinRequests) => Calls.Add("CheckinUsingServerProduct " + checkinRequests.Single().RequestName);

    /// <summary>
    /// Echoes the flag, so a guest counts as blocked exactly when the UI is requested.
    /// </summary>
    public bool IsBlockedGuest(bool showUi) => showUi;

    public void ReloadLicenseInformation() => Calls.Add("ReloadLicenseInformation");

    /// <summary>
    /// Appends " served" to the name before delegating, so "Pkg" yields a serial record named "Pkg
    /// served" with serial "SN-1", which tells server lookups apart from local ones.
    /// </summary>
    public bool GetSerialNumberForServerCheckout(string licenseName, Version version, out SerialNumberInfo serialNumberInfo) => GetSerialNumber(licenseName + " served", version, out serialNumberInfo);

    public INilmCheckoutResultsAdapter StartLicensingWizard(IReadOnlyList<CheckoutRequest> checkoutRequests, CustomWizardInfo customInfo, CultureInfo locale, out IWizardResponseAdapter wizardResponseAdapter) => throw new NotSupportedException();
  }
}
