/*
 * Wraps a CheckoutResults object of the client library behind INilmCheckoutResultsAdapter, so the
 * handler and converter can query it per request. Each method passes the request straight to the
 * same-named method of the wrapped object and returns its answer unchanged, with no checks,
 * caching or conversion. The answers depend entirely on whether the wrapped results know the
 * request.
 */
using System;
using NationalInstruments.LicenseManagement.Client;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Wraps the checkout results of the licence-manager client; every member forwards to them.
  /// </summary>
  internal sealed class NilmCheckoutResultsAdapter : INilmCheckoutResultsAdapter
  {
    /// <summary>
    /// The reference is stored as given. A null passed here shows up only when a member is first
    /// called.
    /// </summary>
    public NilmCheckoutResultsAdapter(CheckoutResults nilmCheckoutResults)
    {
      InnerCheckoutResults = nilmCheckoutResults;
    }

    /// <summary>
    /// Internal, so code in this assembly and the test assembly can reach the wrapped object.
    /// </summary>
    internal CheckoutResults InnerCheckoutResults { get; }

    public CheckoutStatus GetStatus(CheckoutRequest request) => InnerCheckoutResults.GetStatus(request);

    public bool IsCheckoutFromServer(CheckoutRequest request) => InnerCheckoutResults.IsCheckoutFromServer(request);

    public int GetPotentialDemoDays(CheckoutRequest request) => InnerCheckoutResults.GetPotentialDemoDays(request);

    public int GetPotentialFullDemoDays(CheckoutRequest request) => InnerCheckoutResults.GetPotentialFullDemoDays(request);

    public bool IsSuccessFromBackupLicense(CheckoutRequest request) => InnerCheckoutResults.IsSuccessFromBackupLicense(request);

    public bool IsLocalLicenseExpired(CheckoutRequest request) => InnerCheckoutResults.IsLocalLicenseExpired(request);

    public bool ClockRollbackOnLocalSystem(CheckoutRequest request) => InnerCheckoutResults.ClockRollbackOnLocalSystem(request);

    public bool CanExtendDemo(CheckoutRequest request) => InnerCheckoutResults.CanExtendDemo(request);

    public string GetParentPackageName(CheckoutRequest request) => InnerCheckoutResults.GetParentPackageName(request);

    /// <summary>
    /// Null when there is no expiry. The converter leaves the matching gRPC field unset in that
    /// case.
    /// </summary>
    public DateTime? WhenDoesSuccessExpire(CheckoutRequest request) => InnerCheckoutResults.WhenDoesSuccessExpire(request);

    public DateTime? WhenDoesFullDemoExpire(CheckoutRequest request) => InnerCheckoutResults.WhenDoesFullDemoExpire(request);

    public string GetFailureMessage(CheckoutRequest request) => InnerCheckoutResults.GetFailureMessage(request);
  }
}
