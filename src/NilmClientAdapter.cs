/*
 * Wraps a license client, created for a given culture, behind an adapter interface. Most methods
 * pass their arguments straight to the inner client and return its result unchanged. Checkout
 * calls and the licensing wizard instead wrap the returned objects in adapter types, so callers
 * handle only adapter interfaces. The culture is captured once at construction, and one client
 * then serves every call on the instance.
 */
using NationalInstruments.LicenseManagement.Client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    internal sealed class NilmClientAdapter : INilmClientAdapter
    {
        private readonly CultureInfo _currentCulture;

        /// <summary>
        /// The single client that every forwarding method uses; it is assigned only in the
        /// constructor, so one adapter never switches clients or cultures.
        /// </summary>
        private Client InnerClient { get; set; }

        public NilmClientAdapter(CultureInfo currentCulture)
        {
            _currentCulture = currentCulture;
            // Creating the client here means any exception from its constructor surfaces when the
            // adapter is built rather than on the first call.
            InnerClient = new Client(_currentCulture);
        }

        /// <summary>
        /// Reads a static member of the client type, so the value does not depend on this adapter's
        /// culture or inner client.
        /// </summary>
        public string LicenseFileDirectory => Client.LicenseFileDirectory;

        public INilmCheckoutResultsAdapter Checkout(CheckoutRequest checkoutRequest, DemoStartMode demoStartMode)
        {
            // Results are wrapped so callers see only the adapter interface; the multi-request and
            // server-product checkout overloads below wrap them the same way.
            return new NilmCheckoutResultsAdapter(InnerClient.Checkout(checkoutRequest, demoStartMode));
        }

        public INilmCheckoutResultsAdapter Checkout(IEnumerable<CheckoutRequest> checkoutRequests, DemoStartMode demoStartMode)
        {
            return new NilmCheckoutResultsAdapter(InnerClient.Checkout(checkoutRequests, demoStartMode));
        }

        public INilmCheckoutResultsAdapter CheckoutUsingServerProduct(IEnumerable<CheckoutRequest> checkoutRequests)
        {
            return new NilmCheckoutResultsAdapter(InnerClient.CheckoutUsingServerProduct(checkoutRequests));
        }

        public void Checkin(IEnumerable<CheckoutRequest> checkinRequests)
        {
            InnerClient.Checkin(checkinRequests);
        }

        public void CheckinUsingServerProduct(IEnumerable<CheckoutRequest> checkinRequests)
        {
            InnerClient.CheckinUsingServerProduct(checkinRequests);
        }

        public bool IsBlockedGuest(bool showUi)
        {
            return InnerClient.IsBlockedGuest(showUi);
        }

        public IEnumerable<VlaPolicyResult> GetVlaPolicyValue(string policyGuid, int clientPolicyVersion, long timeout)
        {
            return InnerClient.GetVlaPolicyValue(policyGuid, clientPolicyVersion, timeout);
        }

        public bool GetCurrentUserInfo(out UserInfo currentUserInfo)
        {
            return InnerClient.GetCurrentUserInfo(out currentUserInfo);
        }

        public void ReloadLicenseInformation()
        {
            InnerClient.ReloadLicenseInformation();
        }

        public IEnumerable<PackageInfo> GetPackageInfoForComponent(string componentName, Version componentVersion)
        {
            return InnerClient.GetPackageInfoForComponent(componentName, componentVersion);
        }

        public bool GetSerialNumber(string licenseName, Version version, out SerialNumberInfo serialNumberInfo)
        {
            return InnerClient.GetSerialNumber(licenseName, version, out serialNumberInfo);
        }

        public bool GetSerialNumberForServerCheckout(string licenseName, Version version, out SerialNumberInfo serialNumberInfo)
        {
            return InnerClient.GetSerialNumberForServerCheckout(licenseName, version, out serialNumberInfo);
        }

        public string GetEntitlementLineId(string licenseName, Version version)
        {
            return InnerClient.GetEntitlementLineId(licenseName, version);
        }

        public void AddComplianceDataConsumer(IProducerConsumerCollection<string> complianceDataConsumer)
        {
            InnerClient.AddComplianceDataConsumer(complianceDataConsumer);
        }

        public INilmCheckoutResultsAdapter StartLicensingWizard(IReadOnlyList<CheckoutRequest> checkoutRequests, CustomWizardInfo customInfo, CultureInfo locale, out IWizardResponseAdapter wizardResponseAdapter)
        {
            // If the wizard call throws, the exception propagates and neither adapter is created;
            // otherwise both the checkout results and the wizard response are wrapped before
            // returning.
            var checkoutResults = InnerClient.StartLicensingWizard(checkoutRequests, customInfo, locale, out var wizardResponse);
            var checkoutResultsAdapter = new NilmCheckoutResultsAdapter(checkoutResults);
            wizardResponseAdapter = new WizardResponseAdapter(wizardResponse);
            return checkoutResultsAdapter;
        }
    }
}
