/*
 * Each call to Create builds a new NilmClientAdapter for the given culture, so each caller gets
 * its own inner client.
 */
using NationalInstruments.LicenseManagement.Client;
using System.Collections.Concurrent;
using System.Globalization;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    internal sealed class NilmClientAdapterFactory : INilmClientAdapterFactory
    {
        public INilmClientAdapter Create(CultureInfo cultureInfo)
        {
            return new NilmClientAdapter(cultureInfo);
        }
    }
}
