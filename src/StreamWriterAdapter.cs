/*
 * Wraps a StreamWriter behind an adapter interface so that writing, flushing and disposing go
 * through that interface. The writer is built from the caller's stream, encoding, buffer size and
 * leaveOpen flag. Disposing the adapter disposes the writer, which closes the stream unless
 * leaveOpen was true.
 */
using NationalInstruments.LicenseManagement.Client;
using System;
using System.IO;
using System.Text;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
    internal sealed class StreamWriterAdapter : IStreamWriterAdapter
    {
        internal StreamWriter InnerStreamWriter { get; }

        public StreamWriterAdapter(Stream stream, Encoding encoding, int bufferSize, bool leaveOpen)
        {
            InnerStreamWriter = new StreamWriter(stream, encoding, bufferSize, leaveOpen);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // There are no unmanaged resources to release, but
            // we don't have a finalizer either.
            InnerStreamWriter.Dispose();
        }

        public void WriteLine(string value)
        {
            InnerStreamWriter.WriteLine(value);
        }

        public void Flush()
        {
            InnerStreamWriter.Flush();
        }
    }
}
