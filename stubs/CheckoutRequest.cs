// Stand-in for the licence-manager client library's checkout request (see README.md).
namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// One licence asked for; compared by value (name, version, type, client id).
  /// </summary>
  public sealed record CheckoutRequest
  {
    public CheckoutRequest(string requestName, Version version, string clientId)
    {
      RequestName = requestName;
      Version = version;
      ClientId = clientId ?? string.Empty;
    }

    public CheckoutRequest(string requestName, Version version, RequestType requestType)
    {
      RequestName = requestName;
      Version = version;
      RequestType = requestType;
    }

    public string RequestName { get; }

    public Version Version { get; }

    public RequestType RequestType { get; }

    public string ClientId { get; } = string.Empty;
  }
}
