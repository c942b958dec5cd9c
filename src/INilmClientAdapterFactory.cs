using System.Globalization;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Creates <see cref="INilmClientAdapter"/> instances.
  /// </summary>
  internal interface INilmClientAdapterFactory
  {
    INilmClientAdapter Create(CultureInfo cultureInfo);
  }
}
