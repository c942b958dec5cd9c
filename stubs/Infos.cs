// Stand-in for the licence-manager client library's information records (see README.md).
namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  public sealed record CustomWizardInfo(WizardMode WizardMode, string ProductName, Version Version, DemoStartMode DemoStartMode);

  public sealed record SerialNumberInfo(string LicenseName, Version LicenseVersion, string SerialNumber, string ProductDisplayName);

  public sealed record PackageInfo(string PackageName, Version PackageVersion, string ProductName, string DisplayName);

  public sealed record UserInfo(string FirstName, string LastName, string Company);
}

namespace NationalInstruments.LicenseManagement.Client
{
  using NationalInstruments.LicenseManagement.NilmCompatibility;

  public sealed record VlaPolicyResult(string ServerName, int? ServerPolicyVersion, int? ResultInt, string ResultString, VlaPolicyStatus Status);
}
