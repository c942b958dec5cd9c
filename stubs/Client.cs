// Stand-in for the licence-manager client library (see README.md). It reaches no licence server
// and refuses every licence: every checkout fails, no demo starts and no activation is made.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NationalInstruments.LicenseManagement.Client;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// The client that the compatibility layer calls. It lives beside its callers' namespace because
  /// inside it the plain name <c>Client</c> would otherwise mean the namespace of that name.
  /// </summary>
  public sealed class Client
  {
    private readonly CultureInfo _culture;

    private readonly List<IProducerConsumerCollection<string>> _complianceDataConsumers = new List<IProducerConsumerCollection<string>>();

    public Client(CultureInfo culture)
    {
      _culture = culture;
    }

    public static string LicenseFileDirectory =>
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LicenseManagement", "Licenses");

    public CheckoutResults Checkout(CheckoutRequest checkoutRequest, DemoStartMode demoStartMode)
    {
      return Checkout(new[] { checkoutRequest }, demoStartMode);
    }

    public CheckoutResults Checkout(IEnumerable<CheckoutRequest> checkoutRequests, DemoStartMode demoStartMode)
    {
      return Refuse(checkoutRequests);
    }

    public CheckoutResults CheckoutUsingServerProduct(IEnumerable<CheckoutRequest> checkoutRequests)
    {
      return Refuse(checkoutRequests);
    }

    public void Checkin(IEnumerable<CheckoutRequest> checkinRequests)
    {
      // Nothing was checked out, so there is nothing to release.
    }

    public void CheckinUsingServerProduct(IEnumerable<CheckoutRequest> checkinRequests)
    {
      // Nothing was checked out, so there is nothing to release.
    }

    public bool IsBlockedGuest(bool showUi)
    {
      return false;
    }

    public IEnumerable<VlaPolicyResult> GetVlaPolicyValue(string policyGuid, int clientPolicyVersion, long timeout)
    {
      // No volume-licence server is set up, so none answers.
      return Enumerable.Empty<VlaPolicyResult>();
    }

    public bool GetCurrentUserInfo(out UserInfo currentUserInfo)
    {
      currentUserInfo = null;
      return false;
    }

    public void ReloadLicenseInformation()
    {
      // No licence file is ever read, so there is nothing to reload.
    }

    public IEnumerable<PackageInfo> GetPackageInfoForComponent(string componentName, Version componentVersion)
    {
      return Enumerable.Empty<PackageInfo>();
    }

    public bool GetSerialNumber(string licenseName, Version version, out SerialNumberInfo serialNumberInfo)
    {
      serialNumberInfo = null;
      return false;
    }

    public bool GetSerialNumberForServerCheckout(string licenseName, Version version, out SerialNumberInfo serialNumberInfo)
    {
      serialNumberInfo = null;
      return false;
    }

    public string GetEntitlementLineId(string licenseName, Version version)
    {
      return string.Empty;
    }

    public void AddComplianceDataConsumer(IProducerConsumerCollection<string> complianceDataConsumer)
    {
      // Kept for reports of granted licences; a refused checkout produces none.
      lock (_complianceDataConsumers)
      {
        _complianceDataConsumers.Add(complianceDataConsumer);
      }
    }

    public CheckoutResults StartLicensingWizard(IReadOnlyList<CheckoutRequest> checkoutRequests, CustomWizardInfo customInfo, CultureInfo locale, out WizardResponse wizardResponse)
    {
      // No wizard is shown, so no activation is attempted.
      wizardResponse = new WizardResponse(checkoutRequests);
      return Refuse(checkoutRequests);
    }

    private CheckoutResults Refuse(IEnumerable<CheckoutRequest> checkoutRequests)
    {
      return new CheckoutResults(checkoutRequests.Distinct().ToDictionary(
        request => request,
        request => string.Format(_culture, "No licence for {0} {1} is available.", request.RequestName, request.Version)));
    }
  }
}

namespace NationalInstruments.LicenseManagement.Client
{
  using NationalInstruments.LicenseManagement.NilmCompatibility;

  /// <summary>
  /// The refused results of one checkout call; a request that was not part of the call throws
  /// <see cref="KeyNotFoundException"/>.
  /// </summary>
  public sealed class CheckoutResults
  {
    private readonly IReadOnlyDictionary<CheckoutRequest, string> _failureMessages;

    internal CheckoutResults(IReadOnlyDictionary<CheckoutRequest, string> failureMessages)
    {
      _failureMessages = failureMessages;
    }

    public CheckoutStatus GetStatus(CheckoutRequest request) => Refused(request, CheckoutStatus.Failure);

    public bool IsCheckoutFromServer(CheckoutRequest request) => Refused(request, false);

    public int GetPotentialDemoDays(CheckoutRequest request) => Refused(request, 0);

    public int GetPotentialFullDemoDays(CheckoutRequest request) => Refused(request, 0);

    public bool IsSuccessFromBackupLicense(CheckoutRequest request) => Refused(request, false);

    public bool IsLocalLicenseExpired(CheckoutRequest request) => Refused(request, false);

    public bool ClockRollbackOnLocalSystem(CheckoutRequest request) => Refused(request, false);

    public bool CanExtendDemo(CheckoutRequest request) => Refused(request, false);

    public string GetParentPackageName(CheckoutRequest request) => Refused<string>(request, null);

    public DateTime? WhenDoesSuccessExpire(CheckoutRequest request) => Refused<DateTime?>(request, null);

    public DateTime? WhenDoesFullDemoExpire(CheckoutRequest request) => Refused<DateTime?>(request, null);

    public string GetFailureMessage(CheckoutRequest request) => _failureMessages[request];

    private T Refused<T>(CheckoutRequest request, T value)
    {
      _ = _failureMessages[request];
      return value;
    }
  }

  /// <summary>
  /// The answer of a wizard that was not shown: nothing attempted, every request failed.
  /// </summary>
  public sealed class WizardResponse
  {
    private readonly HashSet<CheckoutRequest> _requests;

    internal WizardResponse(IEnumerable<CheckoutRequest> requests)
    {
      _requests = new HashSet<CheckoutRequest>(requests);
    }

    public bool ActivationAttempted => false;

    public bool AllActivationsSuccessful => false;

    public ActivationResult GetActivationResult(CheckoutRequest checkoutRequest)
    {
      if (!_requests.Contains(checkoutRequest))
      {
        throw new KeyNotFoundException($"{checkoutRequest.RequestName} was not part of the wizard's requests.");
      }

      return ActivationResult.Failure;
    }
  }
}
