/*
 * Converts between the gRPC V1 message types and the in-process NILM types in both directions.
 * Most enum conversions shift the integer value by one, up when going to gRPC and down when coming
 * from it. Checkout results take this path: the serialized compliance reports are parsed once into
 * current and expired lists. Each request is then turned into a result by querying the results
 * adapter. A request the adapter has no result for is dropped from the output. The logger adapter
 * is used only to report compliance entries that could not be parsed.
 */
using System;
using System.Collections.Generic;
using Google.Protobuf.WellKnownTypes;
using HaplplPackageInfo = NationalInstruments.LicenseManagement.NilmCompatibility.V1.PackageInfo;
using HaplplSerialNumberInfo = NationalInstruments.LicenseManagement.NilmCompatibility.V1.SerialNumberInfo;
using HaplplUserInfo = NationalInstruments.LicenseManagement.NilmCompatibility.V1.UserInfo;
using HaplplWizardResponse = NationalInstruments.LicenseManagement.NilmCompatibility.V1.WizardResponse;
using NilmPackageInfo = NationalInstruments.LicenseManagement.NilmCompatibility.PackageInfo;
using NilmUserInfo = NationalInstruments.LicenseManagement.NilmCompatibility.UserInfo;
using NilmWizardResponseAdapter = NationalInstruments.LicenseManagement.NilmCompatibility.IWizardResponseAdapter;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// <para>
  /// Facilitates conversions between gRPC types and types used by the real NILM infrastructure.
  /// </para>
  /// </summary>
  internal sealed class GrpcTypeConverter : IGrpcTypeConverter
  {
    private const string ComplianceDataCompatibilityLayerKey = "nilm_compatibility_layer";
    /// <summary>
    /// Used only to log, at Debug level, compliance reports that are discarded during parsing.
    /// </summary>
    internal ILoggerAdapter LoggerAdapter { get; set; }

    public GrpcTypeConverter(ILoggerAdapter loggerAdapter)
    {
      LoggerAdapter = loggerAdapter;
    }

    public CheckoutRequest ConvertGrpcCheckoutDataToNilmCheckoutRequest(NilmCompatibility.V1.CheckoutData checkoutData)
    {
      CheckoutRequest checkoutRequest;
      // A non-empty ClientId takes precedence, and the request type in the message is then
      // ignored; only without a ClientId is the request type converted and used.
      var version = new Version(checkoutData.Version);
      if (!string.IsNullOrEmpty(checkoutData.ClientId))
      {
        checkoutRequest = new CheckoutRequest(checkoutData.RequestName, version, checkoutData.ClientId);
      }
      else
      {
        RequestType requestType = ConvertGrpcRequestTypeToNilmRequestType(checkoutData.RequestType);
        checkoutRequest = new CheckoutRequest(checkoutData.RequestName, version, requestType);
      }

      return checkoutRequest;
    }

    public NilmCompatibility.V1.CheckoutData ConvertNilmCheckoutRequestToGrpcCheckoutData(
      CheckoutRequest checkoutRequest)
    {
      // The version is written as three dot-separated parts, so any further component of the NILM
      // version is not carried over.
      return new NilmCompatibility.V1.CheckoutData
      {
        RequestName = checkoutRequest.RequestName,
        Version = ConvertNilmVersionToString(checkoutRequest.Version),
        RequestType = ConvertNilmRequestTypeToGrpcRequestType(checkoutRequest.RequestType),
        ClientId = checkoutRequest.ClientId,
      };
    }

    public List<NilmCompatibility.V1.CheckoutResult> ConvertNilmCheckoutResultsToGrpcCheckoutResults(
      IEnumerable<CheckoutRequest> checkoutRequests,
      INilmCheckoutResultsAdapter results,
      IEnumerable<string> serializedComplianceData)
    {
      // Order follows checkoutRequests, but requests with no checkout result are left out, so the
      // list can be shorter than the input.
      var grpcCheckoutResults = new List<NilmCompatibility.V1.CheckoutResult>();

      // Parsed once, before the loop, so every returned result carries the same current and
      // expired compliance lists.
      AddDeserializedComplianceData(
        serializedComplianceData,
        out IList<NilmCompatibility.V1.LicenseComplianceData> complianceData,
        out IList<NilmCompatibility.V1.LicenseComplianceData> expiredComplianceData);

      foreach (CheckoutRequest checkoutRequest in checkoutRequests)
      {
        NilmCompatibility.V1.CheckoutResult grpcCheckoutResult = PopulateCheckoutResult(
          results,
          checkoutRequest,
          complianceData,
          expiredComplianceData);
        if (grpcCheckoutResult != null)
        {
          grpcCheckoutResults.Add(grpcCheckoutResult);
        }
      }

      return grpcCheckoutResults;
    }

    public NilmCompatibility.V1.CheckoutStatus ConvertNilmCheckoutStatusToGrpcCheckoutStatus(CheckoutStatus status)
    {
      // NILM value n becomes gRPC value n + 1; for example, NILM 0 becomes gRPC 1. The same shift,
      // or its reverse, is used by the other enum conversions below.
      return (NilmCompatibility.V1.CheckoutStatus)((int)status + 1);
    }

    public DemoStartMode ConvertGrpcDemoStartModeToNilmDemoStartMode(NilmCompatibility.V1.DemoStartMode demoStartMode)
    {
      return (DemoStartMode)((int)demoStartMode - 1);
    }

    public RequestType ConvertGrpcRequestTypeToNilmRequestType(NilmCompatibility.V1.RequestType requestType)
    {
      // Unspecified maps to Permanent; any other gRPC value n maps to NILM value n - 1, so gRPC 2
      // becomes NILM 1.
      return requestType == NilmCompatibility.V1.RequestType.Unspecified
        ? RequestType.Permanent
        : (RequestType)((int)requestType - 1);
    }

    public NilmCompatibility.V1.RequestType ConvertNilmRequestTypeToGrpcRequestType(RequestType requestType)
    {
      return (NilmCompatibility.V1.RequestType)((int)requestType + 1);
    }

    public NilmCompatibility.V1.VlaPolicyStatus ConvertNilmVlaPolicyStatusToGrpcVlaPolicyStatus(
      VlaPolicyStatus vlaPolicyStatus)
    {
      return (NilmCompatibility.V1.VlaPolicyStatus)((int)vlaPolicyStatus + 1);
    }

    private void AddDeserializedComplianceData(
      IEnumerable<string> serializedComplianceData,
      out IList<NilmCompatibility.V1.LicenseComplianceData> complianceData,
      out IList<NilmCompatibility.V1.LicenseComplianceData> expiredComplianceData)
    {
      // An empty input yields two empty lists rather than null.
      complianceData = new List<NilmCompatibility.V1.LicenseComplianceData>();
      expiredComplianceData = new List<NilmCompatibility.V1.LicenseComplianceData>();
      foreach (string complianceDataEntry in serializedComplianceData)
      {
        // Each report is handled on its own. Any failure discards only that entry and leaves the
        // rest in place: malformed JSON, a JSON null that deserializes to a null entry, a missing
        // version or component list, or a duplicate map key.
        try
        {
          ComplianceDataEntry entry =
            Newtonsoft.Json.JsonConvert.DeserializeObject<ComplianceDataEntry>(complianceDataEntry);
          var deserializedLicenseComplianceData = new NilmCompatibility.V1.LicenseComplianceData
          {
            ComponentName = entry.ComponentName,
            ComponentVersion = ConvertNilmVersionToString(entry.ComponentVersion),
          };
          foreach (IDictionary<string, string> componentDataEntry in entry.ComponentData)
          {
            var componentData = new NilmCompatibility.V1.LicenseComplianceComponentData();

            // The marker key is added before the entry's own pairs. If a report carries the same
            // key, the protobuf map Add throws on the duplicate, and the whole report is dropped
            // by the catch below.
            componentData.ComponentData.Add(ComplianceDataCompatibilityLayerKey, "true");

            foreach (KeyValuePair<string, string> kvp in componentDataEntry)
            {
              componentData.ComponentData.Add(kvp.Key, kvp.Value);
            }

            deserializedLicenseComplianceData.ComponentData.Add(componentData);
          }

          // The Expired flag alone decides which of the two output lists receives the entry.
          if (entry.Expired)
          {
            expiredComplianceData.Add(deserializedLicenseComplianceData);
          }
          else
          {
            complianceData.Add(deserializedLicenseComplianceData);
          }
        }
        catch
        {
          LoggerAdapter.Log(Microsoft.Extensions.Logging.LogLevel.Debug, "Discarding malformed compliance data report.");
        }
      }
    }

    private string ConvertNilmVersionToString(Version version)
    {
      // For example, a version with Major 1, Minor 2 and Tiny 3 becomes "1.2.3".
      return $"{version.Major}.{version.Minor}.{version.Tiny}";
    }

    private string ConvertNilmVersionToString(IDictionary<string, short> version)
    {
      // A missing part leaves its value at zero, so a map holding only Major 5 produces "5.0.0".
      version.TryGetValue("Major", out short major);
      version.TryGetValue("Minor", out short minor);
      version.TryGetValue("Tiny", out short tiny);
      return ConvertNilmVersionToString(new Version(major, minor, tiny));
    }

    /// <summary>
    /// This sets all fields of the NilmCompatibility.V1.CheckoutResult via querying the Results of a NilmCheckout.
    /// </summary>
    private NilmCompatibility.V1.CheckoutResult PopulateCheckoutResult(
      INilmCheckoutResultsAdapter results,
      CheckoutRequest request,
      IEnumerable<NilmCompatibility.V1.LicenseComplianceData> complianceData,
      IEnumerable<NilmCompatibility.V1.LicenseComplianceData> expiredComplianceData)
    {
      // The results adapter throws KeyNotFoundException for a request that has no checkout yet.
      // That case returns null, and the caller skips it. Any other exception propagates out of the
      // whole conversion.
      try
      {
        NilmCompatibility.V1.CheckoutResult grpcCheckoutResult = new NilmCompatibility.V1.CheckoutResult
        {
          CheckoutData = ConvertNilmCheckoutRequestToGrpcCheckoutData(request),
          Status = ConvertNilmCheckoutStatusToGrpcCheckoutStatus(results.GetStatus(request)),
          IsCheckoutFromServer = results.IsCheckoutFromServer(request),
          PotentialDemoDays = results.GetPotentialDemoDays(request),
          PotentialFullDemoDays = results.GetPotentialFullDemoDays(request),
          IsSuccessFromBackupLicense = results.IsSuccessFromBackupLicense(request),
          IsLocalLicenseExpired = results.IsLocalLicenseExpired(request),
          ClockRollbackOnLocalSystem = results.ClockRollbackOnLocalSystem(request),
          CanExtendDemo = results.CanExtendDemo(request),
        };

        string parentPackageName = results.GetParentPackageName(request);
        // An empty or null parent name leaves the field at its protobuf default.
        if (!string.IsNullOrEmpty(parentPackageName))
        {
          grpcCheckoutResult.ParentPackageName = parentPackageName;
        }

        DateTime? successExpirationDateTime = results.WhenDoesSuccessExpire(request);
        if (successExpirationDateTime != null)
        {
          // Timestamp.FromDateTime accepts only UTC DateTime values. A value of another kind
          // throws ArgumentException, which is not caught here.
          grpcCheckoutResult.WhenDoesSuccessExpire = Timestamp.FromDateTime(successExpirationDateTime.Value);
        }

        DateTime? fullDemoExpirationDateTime = results.WhenDoesFullDemoExpire(request);
        if (fullDemoExpirationDateTime != null)
        {
          grpcCheckoutResult.WhenDoesFullDemoExpire = Timestamp.FromDateTime(fullDemoExpirationDateTime.Value);
        }

        // The same message instances are added to every result built from one conversion call.
        foreach (NilmCompatibility.V1.LicenseComplianceData localComplianceData in complianceData)
        {
          grpcCheckoutResult.ComplianceData.Add(localComplianceData);
        }

        foreach (NilmCompatibility.V1.LicenseComplianceData localComplianceData in expiredComplianceData)
        {
          grpcCheckoutResult.ExpiredComplianceData.Add(localComplianceData);
        }

        string failureMessage = results.GetFailureMessage(request);
        // Protobuf string fields do not accept null, so a missing failure message becomes an empty
        // string.
        grpcCheckoutResult.FailureMessage = failureMessage ?? string.Empty;

        return grpcCheckoutResult;
      }
      catch (KeyNotFoundException)
      {
        // We haven't issued a checkout yet for this request, so skip it.
      }

      return null;
    }

    public NilmCompatibility.V1.UserInfo ConvertNilmUserInfoToGrpcUserInfo(NilmUserInfo userInfo)
    {
      return new HaplplUserInfo
      {
        FirstName = userInfo.FirstName,
        LastName = userInfo.LastName,
        Company = userInfo.Company,
      };
    }

    public CustomWizardInfo ConvertGrpcCustomWizardInfoToNilmCustomWizardInfo(
      NilmCompatibility.V1.CustomWizardInfo grpcCustomWizardInfo)
    {
      // Wizard mode and demo start mode are shifted down by one from their gRPC values, while the
      // version string is handed to the NILM Version constructor.
      return new CustomWizardInfo(
        ConvertGrpcWizardModeToNilmWizardMode(grpcCustomWizardInfo.WizardMode),
        grpcCustomWizardInfo.ProductName,
        new Version(grpcCustomWizardInfo.Version),
        ConvertGrpcDemoStartModeToNilmDemoStartMode(grpcCustomWizardInfo.DemoStartMode));
    }

    public NilmCompatibility.V1.PackageInfo ConvertNilmPackageInfoToGrpcPackageInfo(NilmPackageInfo packageInfo)
    {
      return new HaplplPackageInfo
      {
        PackageName = packageInfo.PackageName,
        PackageVersion = ConvertNilmVersionToString(packageInfo.PackageVersion),
        ProductName = packageInfo.ProductName,
        DisplayName = packageInfo.DisplayName,
      };
    }

    public NilmCompatibility.V1.SerialNumberInfo ConvertNilmSerialNumberInfoToGrpcSerialNumberInfo(
      SerialNumberInfo nilmSerialNumberInfo)
    {
      var serialNumberInfo= new HaplplSerialNumberInfo
      {
        LicenseName = nilmSerialNumberInfo.LicenseName,
        Version = ConvertNilmVersionToString(nilmSerialNumberInfo.LicenseVersion),
        SerialNumber = nilmSerialNumberInfo.SerialNumber,
      };

      // A null display name leaves the field unset, because protobuf string setters reject null.
      if (nilmSerialNumberInfo.ProductDisplayName != null)
      {
        serialNumberInfo.ProductDisplayName = nilmSerialNumberInfo.ProductDisplayName;
      }

      return serialNumberInfo;
    }

    private WizardMode ConvertGrpcWizardModeToNilmWizardMode(NilmCompatibility.V1.WizardMode grpcWizardMode)
    {
      return (WizardMode)((int)grpcWizardMode - 1);
    }

    public NilmCompatibility.V1.WizardResponse ConvertNilmWizardResponseToGrpcWizardResponse(
      NilmWizardResponseAdapter nilmWizardResponse,
      IEnumerable<CheckoutRequest> checkoutRequests)
    {
      return new HaplplWizardResponse
      {
        AllActivationsSuccessful = nilmWizardResponse.AllActivationsSuccessful,
        ActivationAttempted = nilmWizardResponse.ActivationAttempted,
        ActivationResults = { CreateActivationResultsByCheckoutDataCollection(nilmWizardResponse, checkoutRequests) },
      };
    }

    private Google.Protobuf.Collections.RepeatedField<NilmCompatibility.V1.ActivationResultByCheckoutData>
      CreateActivationResultsByCheckoutDataCollection(
        NilmWizardResponseAdapter nilmWizardResponse,
      IEnumerable<CheckoutRequest> checkoutRequests)
    {
      // One entry is produced per request, in the order of checkoutRequests, pairing its converted
      // checkout data with the wizard's activation result for that request.
      var grpcActivationResultCollection = new Google.Protobuf.Collections.RepeatedField<NilmCompatibility.V1.ActivationResultByCheckoutData>();

      foreach (CheckoutRequest checkoutRequest in checkoutRequests)
      {
        NilmCompatibility.V1.CheckoutData checkoutData = ConvertNilmCheckoutRequestToGrpcCheckoutData(checkoutRequest);
        ActivationResult activationResult = nilmWizardResponse.GetActivationResult(checkoutRequest);
        NilmCompatibility.V1.ActivationResult grpcActivationResult =
          ConvertNilmActivationResultToGrpcActivationResult(activationResult);
        grpcActivationResultCollection.Add(new NilmCompatibility.V1.ActivationResultByCheckoutData
        {
          ActivationResult = grpcActivationResult,
          CheckoutData = checkoutData,
        });
      }

      return grpcActivationResultCollection;
    }

    private NilmCompatibility.V1.ActivationResult ConvertNilmActivationResultToGrpcActivationResult(
      ActivationResult nilmActivationResult)
    {
      // NILM activation result n becomes gRPC value n + 1.
      return (NilmCompatibility.V1.ActivationResult)((int)nilmActivationResult + 1);
    }

    /// <summary>
    /// Target shape for one JSON compliance report. ComponentVersion maps the part names Major,
    /// Minor and Tiny to numbers, and ComponentData is a list of string maps, each becoming one
    /// component data message.
    /// </summary>
    private sealed class ComplianceDataEntry
    {
      public bool Expired { get; set; }

      public string ComponentName { get; set; }

      public IDictionary<string, short> ComponentVersion { get; set; }

      public IEnumerable<IDictionary<string, string>> ComponentData { get; set; }
    }
  }
}
