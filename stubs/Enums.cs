// Stand-in for the licence-manager client library's enumerations (see README.md).
namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  public enum RequestType
  {
    Permanent = 0,
    Package,
    Family,
  }

  public enum DemoStartMode
  {
    BeginAnyVersionDemo = 0,
    BeginOnlySameVersionDemo,
    DoNotBeginDemo,
  }

  public enum CheckoutStatus
  {
    Success = 0,
    FullDemoSuccess,
    DemoSuccess,
    Failure,
  }

  public enum VlaPolicyStatus
  {
    Success = 0,
    NotSupported,
    Timeout,
    Failure,
  }

  public enum WizardMode
  {
    LaunchProduct = 0,
    ActivateRequest,
    ActivateAll,
    ExtendEvaluationRequest,
  }

  public enum ActivationResult
  {
    Success = 0,
    Failure,
    FailureLicenseFileNotPresent,
    Canceled,
    ServerError,
    NetworkConnectionError,
    UnknownError,
  }
}
