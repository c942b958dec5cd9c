/*
 * Calls GrpcTypeConverter directly, with no handler or transport in between. A RecordingLogger
 * lets tests count the entries the converter logs. The tests cover the enum mappings, the rule
 * that a client id outranks the request type, the conversion of checkout results, the parsing and
 * sorting of compliance reports, and serial-number info with a missing field.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Extensions.Logging;

namespace NationalInstruments.LicenseManagement.NilmCompatibility.Tests
{
  public sealed class GrpcTypeConverterTests
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with an empty log.
    /// </summary>
    private readonly RecordingLogger _logger = new RecordingLogger();

    private readonly GrpcTypeConverter _converter;

    public GrpcTypeConverterTests()
    {
      _converter = new GrpcTypeConverter(_logger);
    }

    [Fact]
    public void Enums_ShiftByOne_AndAnUnspecifiedRequestTypeIsPermanent()
    {
      Assert.Equal(V1.CheckoutStatus.Success, _converter.ConvertNilmCheckoutStatusToGrpcCheckoutStatus(CheckoutStatus.Success));
      Assert.Equal(V1.CheckoutStatus.Failure, _converter.ConvertNilmCheckoutStatusToGrpcCheckoutStatus(CheckoutStatus.Failure));
      Assert.Equal(DemoStartMode.BeginAnyVersionDemo, _converter.ConvertGrpcDemoStartModeToNilmDemoStartMode(V1.DemoStartMode.BeginAnyVersionDemo));
      // Component has no counterpart of its own and becomes Permanent.
      Assert.Equal(RequestType.Permanent, _converter.ConvertGrpcRequestTypeToNilmRequestType(V1.RequestType.Component));
      Assert.Equal(RequestType.Family, _converter.ConvertGrpcRequestTypeToNilmRequestType(V1.RequestType.Family));
      // An unset request type is also read as Permanent. This is why the Item helper's default
      // works.
      Assert.Equal(RequestType.Permanent, _converter.ConvertGrpcRequestTypeToNilmRequestType(V1.RequestType.Unspecified));
      Assert.Equal(V1.RequestType.Package, _converter.ConvertNilmRequestTypeToGrpcRequestType(RequestType.Package));
      Assert.Equal(V1.VlaPolicyStatus.NotSupported, _converter.ConvertNilmVlaPolicyStatusToGrpcVlaPolicyStatus(VlaPolicyStatus.NotSupported));

      CustomWizardInfo wizardInfo = _converter.ConvertGrpcCustomWizardInfoToNilmCustomWizardInfo(new V1.CustomWizardInfo
      {
        WizardMode = V1.WizardMode.ExtendEvaluationRequest,
        ProductName = "product",
        Version = "3.2",
        DemoStartMode = V1.DemoStartMode.DoNotBeginDemo,
      });
      // A two-part "3.2" becomes 3.2.0; the missing part is filled with zero.
      Assert.Equal(new CustomWizardInfo(WizardMode.ExtendEvaluationRequest, "product", new Version(3, 2, 0), DemoStartMode.DoNotBeginDemo), wizardInfo);
    }

    [Fact]
    public void CheckoutData_ClientIdTakesPrecedenceOverRequestType()
    {
      // The item asks for Family but carries client id "client".
      CheckoutRequest request = _converter.ConvertGrpcCheckoutDataToNilmCheckoutRequest(NilmCompatibilityServiceTests.Item("name", V1.RequestType.Family, "client"));

      Assert.Equal(new CheckoutRequest("name", new Version(2, 1, 0), "client"), request);
      // The client id wins: the type ends up Permanent despite Family.
      Assert.Equal(RequestType.Permanent, request.RequestType);
    }

    [Fact]
    public void CheckoutResults_ConvertAGrantedResult_AndSkipARequestWithoutResult()
    {
      var granted = new CheckoutRequest("granted", new Version(1, 0, 0), RequestType.Package);
      var other = new CheckoutRequest("other", new Version(1, 0, 0), RequestType.Package);

      // The results know only the granted request, so "other" yields nothing and exactly one
      // result remains.
      V1.CheckoutResult result = Assert.Single(_converter.ConvertNilmCheckoutResultsToGrpcCheckoutResults(
        new[] { other, granted }, new GrantedResults(granted), Enumerable.Empty<string>()));

      Assert.Equal("granted", result.CheckoutData.RequestName);
      Assert.Equal(V1.CheckoutStatus.Success, result.Status);
      Assert.Equal("suite", result.ParentPackageName);
      Assert.Equal(Timestamp.FromDateTime(GrantedResults.Expiry), result.WhenDoesSuccessExpire);
      Assert.Equal(Timestamp.FromDateTime(GrantedResults.Expiry.AddDays(1)), result.WhenDoesFullDemoExpire);
      // These values come from GrantedResults and must pass through the conversion unchanged.
      Assert.Equal((7, 30, true, true), (result.PotentialDemoDays, result.PotentialFullDemoDays, result.IsCheckoutFromServer, result.CanExtendDemo));
      Assert.Equal(string.Empty, result.FailureMessage);
    }

    [Fact]
    public void ComplianceReports_AreMarkedAndSplit_AndBadReportsAreDropped()
    {
      var request = new CheckoutRequest("granted", new Version(1, 0, 0), RequestType.Permanent);
      // In order, the reports are: a current report, text that is not JSON, an expired report, and
      // a report that already carries the marker key.
      var reports = new List<string>
      {
        "{\"Expired\":false,\"ComponentName\":\"current\",\"ComponentVersion\":{\"Major\":4},\"ComponentData\":[{\"seat\":\"1\"}]}",
        "not json",
        "{\"Expired\":true,\"ComponentName\":\"expired\",\"ComponentVersion\":{\"Major\":1,\"Minor\":2,\"Tiny\":3},\"ComponentData\":[]}",
        "{\"ComponentName\":\"marked\",\"ComponentVersion\":{},\"ComponentData\":[{\"nilm_compatibility_layer\":\"x\"}]}",
      };

      V1.CheckoutResult result = _converter.ConvertNilmCheckoutResultsToGrpcCheckoutResults(new[] { request }, new GrantedResults(request), reports).Single();

      // Only the first report lands in the current list. The already-marked report is dropped,
      // along with the non-JSON one.
      V1.LicenseComplianceData current = Assert.Single(result.ComplianceData);
      // A version with only Major set, such as 4, is written as "4.0.0".
      Assert.Equal(("current", "4.0.0"), (current.ComponentName, current.ComponentVersion));
      // The converter adds the marker key, set to "true", next to the report's own keys.
      Assert.Equal(
        new Dictionary<string, string> { ["nilm_compatibility_layer"] = "true", ["seat"] = "1" },
        Assert.Single(current.ComponentData).ComponentData);
      V1.LicenseComplianceData expired = Assert.Single(result.ExpiredComplianceData);
      // The expired report goes to its own list, with its full version 1.2.3.
      Assert.Equal(("expired", "1.2.3"), (expired.ComponentName, expired.ComponentVersion));
      // Two Debug entries, as many as the reports dropped.
      Assert.Equal(2, _logger.Entries.Count(entry => entry.Level == LogLevel.Debug));
    }

    [Fact]
    public void SerialNumberInfo_WithoutProductDisplayName_IsConverted()
    {
      // ProductDisplayName is null here.
      V1.SerialNumberInfo info = _converter.ConvertNilmSerialNumberInfoToGrpcSerialNumberInfo(new SerialNumberInfo("licence", new Version(2, 0, 1), "SN", null));

      // The null display name comes out as an empty string, as protobuf strings need.
      Assert.Equal(("licence", "2.0.1", "SN", string.Empty), (info.LicenseName, info.Version, info.SerialNumber, info.ProductDisplayName));
    }
  }
}
