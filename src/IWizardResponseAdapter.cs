namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// The outcome of a licensing wizard.
  /// </summary>
  internal interface IWizardResponseAdapter
  {
    bool ActivationAttempted { get; }

    bool AllActivationsSuccessful { get; }

    ActivationResult GetActivationResult(CheckoutRequest checkoutRequest);
  }
}
