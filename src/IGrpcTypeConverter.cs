/*
 * Declares the conversions that LicenseServerRequestHandler relies on to move data between the V1
 * gRPC messages and the licence-manager client's types, each in the one direction the handler
 * needs.
 */
using System.Collections.Generic;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Conversions between gRPC types and the licence-manager client's types.
  /// </summary>
  internal interface IGrpcTypeConverter
  {
    /// <summary>
    /// The tests show that a client id, when given, takes precedence over the request type, and
    /// that an unset gRPC request type is read as Permanent.
    /// </summary>
    CheckoutRequest ConvertGrpcCheckoutDataToNilmCheckoutRequest(V1.CheckoutData checkoutData);

    V1.CheckoutData ConvertNilmCheckoutRequestToGrpcCheckoutData(CheckoutRequest checkoutRequest);

    /// <summary>
    /// Yields one result per request that the results know. A request without a result is skipped,
    /// which is why GetCheckoutResult takes FirstOrDefault. The compliance reports are the ones
    /// stored with the checkout.
    /// </summary>
    List<V1.CheckoutResult> ConvertNilmCheckoutResultsToGrpcCheckoutResults(
      IEnumerable<CheckoutRequest> checkoutRequests,
      INilmCheckoutResultsAdapter results,
      IEnumerable<string> serializedComplianceData);

    V1.CheckoutStatus ConvertNilmCheckoutStatusToGrpcCheckoutStatus(CheckoutStatus status);

    DemoStartMode ConvertGrpcDemoStartModeToNilmDemoStartMode(V1.DemoStartMode demoStartMode);

    RequestType ConvertGrpcRequestTypeToNilmRequestType(V1.RequestType requestType);

    V1.RequestType ConvertNilmRequestTypeToGrpcRequestType(RequestType requestType);

    V1.VlaPolicyStatus ConvertNilmVlaPolicyStatusToGrpcVlaPolicyStatus(VlaPolicyStatus vlaPolicyStatus);

    V1.UserInfo ConvertNilmUserInfoToGrpcUserInfo(UserInfo userInfo);

    CustomWizardInfo ConvertGrpcCustomWizardInfoToNilmCustomWizardInfo(V1.CustomWizardInfo grpcCustomWizardInfo);

    V1.PackageInfo ConvertNilmPackageInfoToGrpcPackageInfo(PackageInfo packageInfo);

    V1.SerialNumberInfo ConvertNilmSerialNumberInfoToGrpcSerialNumberInfo(SerialNumberInfo nilmSerialNumberInfo);

    /// <summary>
    /// The requests are passed in so that the activation results come back one per request, in the
    /// order given.
    /// </summary>
    V1.WizardResponse ConvertNilmWizardResponseToGrpcWizardResponse(
      IWizardResponseAdapter nilmWizardResponse,
      IEnumerable<CheckoutRequest> checkoutRequests);
  }
}
