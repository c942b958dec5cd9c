/*
 * Wraps a wizard response from the license client so callers read its activation flags and
 * per-request activation results through an adapter interface. Each member reads from the wrapped
 * response when it is called, so the adapter keeps no copy of that state. The wrapped object is
 * also exposed to internal code.
 */
using NationalInstruments.LicenseManagement.Client;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "NilmCore.NilmCompatibility.dll provides a GUID-compatible interface for acessing this internal class")]
    internal sealed class WizardResponseAdapter : IWizardResponseAdapter
    {
        public WizardResponseAdapter(WizardResponse nilmWizardResponse)
        {
            InnerWizardResponse = nilmWizardResponse;
        }

        public bool ActivationAttempted => InnerWizardResponse.ActivationAttempted;

        public bool AllActivationsSuccessful => InnerWizardResponse.AllActivationsSuccessful;

        public ActivationResult GetActivationResult(CheckoutRequest checkoutRequest)
        {
            return InnerWizardResponse.GetActivationResult(checkoutRequest);
        }

        internal WizardResponse InnerWizardResponse { get; }
    }
}
