/*
 * Each call builds a new StreamWriterAdapter, passing all four arguments through unchanged, over
 * the stream the caller supplies.
 */
using NationalInstruments.LicenseManagement.Client;
using System.IO;
using System.Text;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    internal sealed class StreamWriterAdapterFactory : IStreamWriterAdapterFactory
    {
        public IStreamWriterAdapter Create(Stream stream, Encoding encoding, int bufferSize, bool leaveOpen)
        {
            return new StreamWriterAdapter(stream, encoding, bufferSize, leaveOpen);
        }
    }
}
