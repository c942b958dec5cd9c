/*
 * Lists the licence-manager client operations that the handler relays to. Each session holds its
 * own instance, and one shared instance serves the calls that carry no session id. Checkout-like
 * calls return an INilmCheckoutResultsAdapter that the handler stores and reads later.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using NationalInstruments.LicenseManagement.Client;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// The licence-manager client's operations.
  /// </summary>
  internal interface INilmClientAdapter
  {
    string LicenseFileDirectory { get; }

    INilmCheckoutResultsAdapter Checkout(CheckoutRequest checkoutRequest, DemoStartMode demoStartMode);

    INilmCheckoutResultsAdapter Checkout(IEnumerable<CheckoutRequest> checkoutRequests, DemoStartMode demoStartMode);

    INilmCheckoutResultsAdapter CheckoutUsingServerProduct(IEnumerable<CheckoutRequest> checkoutRequests);

    void Checkin(IEnumerable<CheckoutRequest> checkinRequests);

    void CheckinUsingServerProduct(IEnumerable<CheckoutRequest> checkinRequests);

    bool IsBlockedGuest(bool showUi);

    IEnumerable<VlaPolicyResult> GetVlaPolicyValue(string policyGuid, int clientPolicyVersion, long timeout);

    /// <summary>
    /// The out value is read only when this returns true, so an implementation may leave it null
    /// otherwise.
    /// </summary>
    bool GetCurrentUserInfo(out UserInfo currentUserInfo);

    void ReloadLicenseInformation();

    IEnumerable<PackageInfo> GetPackageInfoForComponent(string componentName, Version componentVersion);

    /// <summary>
    /// As with GetCurrentUserInfo, the handler converts serialNumberInfo only when the result is
    /// true.
    /// </summary>
    bool GetSerialNumber(string licenseName, Version version, out SerialNumberInfo serialNumberInfo);

    bool GetSerialNumberForServerCheckout(string licenseName, Version version, out SerialNumberInfo serialNumberInfo);

    /// <summary>
    /// May return null. The handler sends an empty string in its place.
    /// </summary>
    string GetEntitlementLineId(string licenseName, Version version);

    /// <summary>
    /// The handler passes each session's queue here before the session can be used. Reports placed
    /// in it are drained into the next stored checkout.
    /// </summary>
    void AddComplianceDataConsumer(IProducerConsumerCollection<string> complianceDataConsumer);

    /// <summary>
    /// Returns the checkout results and also hands back the wizard's own answer through
    /// wizardResponseAdapter. The handler stores the first and converts the second.
    /// </summary>
    INilmCheckoutResultsAdapter StartLicensingWizard(IReadOnlyList<CheckoutRequest> checkoutRequests, CustomWizardInfo customInfo, CultureInfo locale, out IWizardResponseAdapter wizardResponseAdapter);
  }
}
