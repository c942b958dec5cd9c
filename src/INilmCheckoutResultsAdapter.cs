using System;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// The results of one checkout, asked about request by request; a request that was not part of
  /// the checkout throws <see cref="System.Collections.Generic.KeyNotFoundException"/>.
  /// </summary>
  internal interface INilmCheckoutResultsAdapter
  {
    CheckoutStatus GetStatus(CheckoutRequest request);

    bool IsCheckoutFromServer(CheckoutRequest request);

    int GetPotentialDemoDays(CheckoutRequest request);

    int GetPotentialFullDemoDays(CheckoutRequest request);

    bool IsSuccessFromBackupLicense(CheckoutRequest request);

    bool IsLocalLicenseExpired(CheckoutRequest request);

    bool ClockRollbackOnLocalSystem(CheckoutRequest request);

    bool CanExtendDemo(CheckoutRequest request);

    string GetParentPackageName(CheckoutRequest request);

    DateTime? WhenDoesSuccessExpire(CheckoutRequest request);

    DateTime? WhenDoesFullDemoExpire(CheckoutRequest request);

    string GetFailureMessage(CheckoutRequest request);
  }
}
